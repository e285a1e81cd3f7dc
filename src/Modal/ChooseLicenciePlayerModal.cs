using AdvancedInputFieldPlugin;
using Game;
using System.Collections.Generic;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modal
{
    /// <summary>
    /// ChooseLicenciePlayerModal : an AskModal to ask a player that want to identify himself to choose his selection from the licence file
    /// </summary>
    public class ChooseLicenciePlayerModal : MobileKeyboardAwareModal
    {
        public AdvancedInputField nameInputField;

        public TMPro.TextMeshProUGUI bottomText;

        public PlayersListView playersListView;

        protected override AdvancedInputField KeyboardInputField => nameInputField;

        protected override KeyboardModalPlacement MobileKeyboardPlacement => KeyboardModalPlacement.ResizeToKeepPositiveButtonVisible;

        private Pages.IChoosePlayerHandler ChoosePlayerHandler { get; set; }
        private List<TournamentPlayer> AllPlayers { get; set; }
        private List<TournamentPlayer> FilteredPlayers { get; set; }
        private Utils.IdentificationType IdentificationType { get; set; }

        protected override ModalWidth ModalWidth => PlatformTool.IsPhone ? ModalWidth.MID_WIDE : ModalWidth.NORMAL;

        /// <summary>
        /// Init the modal ui and display it
        /// </summary>
        /// <param name="choosePlayerHandler">The choose player handler to return result to</param>
        /// <param name="allPlayers">The list of avaiable players to filter</param>
        /// <param name="identificationType">How this player was identified</param>
        public void InitAndDisplay(Pages.IChoosePlayerHandler choosePlayerHandler, List<TournamentPlayer> allPlayers, Utils.IdentificationType identificationType)
        {
            ChoosePlayerHandler = choosePlayerHandler;
            AllPlayers = allPlayers;
            IdentificationType = identificationType;
            // A fresh empty list, so nothing is listed until the user types.
            FilteredPlayers = new List<TournamentPlayer>();
            InitUi();
            InitAndDisplay("Liste des licencié(e)s", MessageText, "Mettre à jour", UpdateDatabaseAction);
            FocusOnInputField();
        }

        private static string MessageText => "Entrez les premières lettres de votre nom";

        private void InitUi()
        {
            // Listeners are removed first because the modal can be redisplayed; otherwise each
            // display would add another handler.
            nameInputField.OnValueChanged.RemoveAllListeners();
            nameInputField.OnValueChanged.AddListener(NameInputFieldValuedChanged);
            bottomText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            bottomText.text = BottomText.MakeBold();
            playersListView.Clear();
            // This handler is added without being removed first, so each redisplay adds one more
            // subscription and a click would ask for confirmation once per display.
            playersListView.ItemChosen += BaseItemSelected;
        }

        private static string BottomText => "Vous n'êtes pas dans la liste, ou vos informations sont erronées ? Essayez de //mettre à jour// la base de données des licencié(e)s.";

        private void UpdateDatabaseAction()
        { 
            // A forced check for a new licence file; on completion the list is reopened in edit
            // mode with the same handler and identification type.
            Managers.MainMenu.MainMenuManager.CheckForNewLicenciesFileVersion(canShowNotConnectedToast: true, isDebug: false, () => {
                DatabaseTool.ShowLicenciesPlayersList(ChoosePlayerHandler, tryPickPlayerFromJwt: false, IdentificationType);
            });
        }

        /// <summary>
        /// Handlde the name imput field valued change events : filter the base player list with the corresponding last name first letters
        /// </summary>
        /// <param name="value"></param>
        private void NameInputFieldValuedChanged(string value)
        {
            FilteredPlayers.Clear();
            // Fewer than two typed characters leaves the list empty rather than matching almost
            // everyone.
            if (value.Length >= 2)
            {
                foreach (var player in AllPlayers)
                {
                    // Matching is a case- and accent-insensitive prefix on the last name only, so
                    // "lef" matches "Lefèvre" but not "Alefe".
                    if (player.LastName.ToLower().RemoveDiacritics().StartsWith(value.ToLower().RemoveDiacritics()))
                        FilteredPlayers.Add(player);
                }
            }
            // Sorting runs on every keystroke, even when the list is empty.
            FilteredPlayers.Sort(new PlayersSortComparer());
            UpdatePlayersListView();
        }

        private void UpdatePlayersListView()
        {
            playersListView.SetItems(FilteredPlayers);
        }

        /// <summary>
        /// Handle a new player selected -> ask confirmation
        /// </summary>
        /// <param name="selectedPlayer"></param>
        private void BaseItemSelected(TournamentPlayer selectedPlayer)
        {
            if (selectedPlayer != null)
                AskPlayerConfirmation(this, selectedPlayer);
        }

        /// <summary>
        /// Selet the input field to immediatly start to type
        /// </summary>
        private void FocusOnInputField()
        {
            nameInputField.Select();
        }

        /// <summary>
        /// Ask for confirmation then dismiss the provided modal to identify with this player
        /// </summary>
        /// <param name="baseModal"></param>
        /// <param name="player"></param>
        private void AskPlayerConfirmation(ChooseLicenciePlayerModal baseModal, TournamentPlayer player)
        {
            ModalsManagerLocator.Get().DisplayAskModal("Valider", "Voulez-vous jouer en tant que " + player + "\u00A0?", null, "Confirmer", null, () =>
            {
                // The list modal is dismissed before the handler is notified, so the handler may
                // open new UI without the list on top.
                baseModal.Dismiss();
                ChoosePlayerHandler.PlayerChosen(player, IdentificationType, trySkipPasswordStep: false);
            });
        }


        /// <summary>
        /// Compare two player a first order on last name and second order on first name
        /// </summary>
        private class PlayersSortComparer : IComparer<TournamentPlayer>
        {
            public int Compare(TournamentPlayer player1, TournamentPlayer player2)
            {
                AssertTool.AssertNotNull(player1);
                AssertTool.AssertNotNull(player2);
                // Ordinal comparison orders by character code, so accented or lowercase names do
                // not sort alphabetically as a reader would expect.
                var lastNameComparison = string.Compare(player1.LastName, player2.LastName, System.StringComparison.Ordinal);
                return (lastNameComparison == 0) ? string.Compare(player1.FirstName, player2.FirstName, System.StringComparison.Ordinal) : lastNameComparison;
            }
        }

    }
}
