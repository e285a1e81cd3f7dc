/*
 * Asks for the password of a chosen tournament player before play. The field is prefilled from
 * stored credentials depending on the identification type, and both field and checkbox are hidden
 * when the connector bypasses passwords. Valider routes the typed text through a validation step
 * to the IChoosePlayerHandler, passing the current password-storing preference. The other button
 * closes the modal and reopens the licensee list. UpdatePlayer swaps the player while keeping the
 * same identification type.
 */
using System;
using AdvancedInputFieldPlugin;
using ClientServer;
using Game;
using Pages;
using Platforms;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Modal
{
    public class PlayerPasswordModal : EntryModal
    {
        /// <summary>
        /// Shown only for the ClassicGameServer and ClassicLicencie identification types, and
        /// hidden again when the password is bypassed.
        /// </summary>
        public GameObject passwordStoringCheckBoxLayout;

        private TournamentPlayer Player { get; set; }
        private IChoosePlayerHandler ChoosePlayerHandler { get; set; }
        private Utils.IdentificationType IdentificationType { get; set; }

        public void InitAndDisplay(IChoosePlayerHandler choosePlayerHandler, TournamentPlayer player, Utils.IdentificationType identificationType)
        {
            ChoosePlayerHandler = choosePlayerHandler;
            Player = player;
            IdentificationType = identificationType;
            InitUi();
            // The cast selects the private string overload of TryValidate rather than the public
            // parameterless one. With dismissOnButtonClicked false, the modal stays open after
            // Valider, so an empty password only shows a toast and the user can retry.
            InitAndDisplay("Identification", GetMessage(player), "Changer de licencié(e)", "Valider", () =>
            {
                Dismiss();
                DatabaseTool.ShowLicenciesPlayersList(choosePlayerHandler, false, identificationType);
            }, (Action<string>)TryValidate, dismissOnButtonClicked: false);
        }

        protected override ModalWidth ModalWidth => PlatformTool.IsPhone
            ? ModalWidth.FULL_SCREEN
            : ModalWidth.NORMAL;

        protected override KeyboardModalPlacement MobileKeyboardPlacement
            => KeyboardModalPlacement.KeepModalVisible;

        private void InitUi()
        {
            passwordStoringCheckBoxLayout
                .SetActive(IdentificationType is Utils.IdentificationType.ClassicGameServer or Utils.IdentificationType.ClassicLicencie);

            InitPasswordEntry(inputField, IdentificationType, Player);

            // Bypass overrides the type-based visibility set just above, so no password field or
            // storing option is shown at all.
            if (ConnectorManager.Connector.ShouldBypassPassword)
            {
                inputField.gameObject.SetActive(false);
                passwordStoringCheckBoxLayout.SetActive(false);
            }
        }

        private static void InitPasswordEntry(AdvancedInputField passwordEntryVar, Utils.IdentificationType identificationType, TournamentPlayer player)
        {
            InputFieldHelper.SetFont(passwordEntryVar, TextTool.DefaultPlainTextFontType, true);

            // ClassicLicencie prefills from AccountInfo only when remembering is on and login info
            // exists. ClassicGameServer prefills only if the stored player matches. Any other
            // type, or no match, leaves the field's current text unchanged.
            if (identificationType is Utils.IdentificationType.ClassicLicencie)
            {
                if (AccountInfo.RememberAccountInfo && AccountInfo.HasStoredLoginInfo)
                {
                    passwordEntryVar.Text = AccountInfo.StoredPassword;
                }
            }
            else if (identificationType == Utils.IdentificationType.ClassicGameServer)
            {
                if (IsTherePlayerStoredPassword(player))
                {
                    passwordEntryVar.Text = PlayerStoringInfoHelper.StoredPassword;
                }
            }
        }

        /// <summary>
        /// All four checks must pass: storing enabled, a stored id, that id equal to this player's
        /// license number, and a non-empty stored password.
        /// </summary>
        private static bool IsTherePlayerStoredPassword(TournamentPlayer player)
        {
            return PlayerStoringInfoHelper.IsPasswordStoringEnabled
                   && PlayerStoringInfoHelper.StoredPlayerId != null
                   && player.LicenseNumber.Equals(PlayerStoringInfoHelper.StoredPlayerId)
                   && !string.IsNullOrEmpty(PlayerStoringInfoHelper.StoredPassword);
        }

        private static string GetMessage(TournamentPlayer player)
        {
            // The instruction about entering the password is appended only when a password is
            // actually required.
            return $"Vous allez jouer en tant que {player}."
                   + (!ConnectorManager.Connector.ShouldBypassPassword
                       ? "\n\nEntrez //le mot de passe de votre espace \"Ma Fiche\"// (votre fiche personnelle sur le site web de la RenneTo)."
                       : "");
        }

        public void ResetPasswordField(bool focusInputField)
        {
            inputField.Text = "";
            if (focusInputField)
            {
                FocusOnInputField();
            }
        }

        private void FocusOnInputField()
        {
            inputField.Select();
        }

        public void StorePasswordCheckBoxClicked()
        {
            // Toggles the shared flag rather than reading the checkbox, so each click must
            // correspond to exactly one state change for the two to stay in step.
            PlayerStoringInfoHelper.IsPasswordStoringEnabled = !PlayerStoringInfoHelper.IsPasswordStoringEnabled;
        }

        public void TryValidate()
        {
            // Invoking the positive button's onClick sends validation through the same path as a
            // real click.
            positiveButton.onClick.Invoke();
        }

        private void TryValidate(string password)
        {
            // An empty or null password is rejected only when a password is required. The method
            // returns without calling the handler.
            if (!ConnectorManager.Connector.ShouldBypassPassword && string.IsNullOrEmpty(password))
            {
                ToastManagerLocator.Get().ShowToast("Le mot de passe doit être spécifié", false);
                return;
            }

            ChoosePlayerHandler.PasswordRetrieved(Player, password, IdentificationType, PlayerStoringInfoHelper.IsPasswordStoringEnabled);
        }

        public void ForgottenPasswordButtonClicked()
        {
            PlatformDependant.OpenWebPage(ConnectionTool.RennetoServerBaseUrl + "mafiche.php?auth_action=ma_fiche");
        }

        public void UpdatePlayer(TournamentPlayer player)
        {
            // Refreshes the message and the prefill for the new player. A stored password for the
            // previous player is not cleared if the new one has none.
            Player = player;
            UpdateMessage(GetMessage(player));
            InitPasswordEntry(inputField, IdentificationType, player);
        }
    }
}
