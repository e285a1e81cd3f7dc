/*
 * Lets the user choose who begins a game, either a specific player from a dropdown or a random
 * draw, and returns the result to the GameStartModal that opened it. The GameStartModal and the
 * base starting id are stored before InitUi, because both the toggle and the dropdown read them. A
 * null starting id means random, both as input and as the validated result.
 */
using Game;
using System.Collections.Generic;
using System.Linq;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    /// <summary>
    /// Modal where the user select who will start the game
    /// </summary>
    public class ChooseStartPlayerModal : AskModal
    {
        public TMPro.TMP_Dropdown manualPlayerChoiceDropdown;

        public Toggle randomChoiceToggle;

        internal GameStartModal GameStartModal { get; private set; }
        private string BaseStartingPlayerId { get; set; }

        private bool IsRandomChoice { get; set; }

        public void InitAndDisplay(GameStartModal gameStartModal, string baseStartingPlayerId)
        {
            GameStartModal = gameStartModal;
            BaseStartingPlayerId = baseStartingPlayerId;
            InitUi();
            InitAndDisplay(title: "Qui commence ?",
                                  message: "Choisissez manuellement ou aléatoirement la personne qui commence la partie.",
                                  positiveText: "Valider",
                                  positiveAction: ValidateButtonClicked);
        }

        private void InitUi()
        {
            InitIsRandomChoiceToggle();
            InitPlayerChoiceDropdown();
        }

        private void ValidateButtonClicked()
        {
            // Random choice sends null. Otherwise the dropdown index is mapped back through
            // GetPotentialStartingPlayersList, whose order matches the options built in
            // InitPlayerChoiceDropdown.
            string startingPlayerId = IsRandomChoice ? null : GetPotentialStartingPlayersList(GameStartModal.Client)[manualPlayerChoiceDropdown.value];
            GameStartModal.ValidateStartingPlayerId(startingPlayerId);
        }

        /// <summary>
        /// Only players who are neither spectating nor waiting for a new game can start. The result
        /// holds their player ids, in the order of the room's player values.
        /// </summary>
        public static List<string> GetPotentialStartingPlayersList(ClientServer.ClassicClient client) => client.GameRoomPlayers.Values.Where(player => !player.IsSpectatingOrWaitingForNewGame).Select(player => player.PlayerId).ToList();

        private void InitPlayerChoiceDropdown()
        {
            manualPlayerChoiceDropdown.ClearOptions();
            manualPlayerChoiceDropdown.itemText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            manualPlayerChoiceDropdown.itemText.fontSize = GetMessageFontSize();
            var playersIds = GetPotentialStartingPlayersList(GameStartModal.Client);
            manualPlayerChoiceDropdown.AddOptions(playersIds.Select(playerId => GameStartModal.Client.GetOnlinePlayerFromId(playerId).TruncatedName).ToList());
            // Preselects the given starting player: for example, index 2 if that id is third in
            // the list. With no id, the first option is selected while the random toggle is on.
            manualPlayerChoiceDropdown.value = BaseStartingPlayerId == null ? 0 : playersIds.IndexOf(BaseStartingPlayerId);
            UpdatePlayerDropdownUi();
        }

        private void InitIsRandomChoiceToggle()
        {
            randomChoiceToggle.GetComponentInChildren<TMPro.TextMeshProUGUI>().fontSize = GetMessageFontSize();
            randomChoiceToggle.GetComponentInChildren<TMPro.TextMeshProUGUI>().font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            // A missing base id means the choice is random, so the toggle starts on.
            IsRandomChoice = BaseStartingPlayerId == null;
            randomChoiceToggle.isOn = IsRandomChoice;
            // Listeners are cleared before the handler is added, so repeated displays do not stack
            // handlers.
            randomChoiceToggle.onValueChanged.RemoveAllListeners();
            randomChoiceToggle.onValueChanged.AddListener(RandomChoiceToggleValueChanged);
        }

        private void RandomChoiceToggleValueChanged(bool value)
        {
            IsRandomChoice = value;
            UpdatePlayerDropdownUi();
        }

        private void UpdatePlayerDropdownUi()
        {
            // The dropdown is locked while random choice is on, because ValidateButtonClicked
            // ignores its value then.
            manualPlayerChoiceDropdown.interactable = !IsRandomChoice;
        }
    }
}
