/*
 * Collects an activation key split into four groups across four input fields, and makes typing and
 * pasting behave like one continuous entry. Each field's diff listener feeds KeyAreaTextChanged,
 * which upper-cases the text and strips a repeated previous group. It also spreads a full pasted
 * key or any overflow across the following fields, moves focus forward on a complete group and
 * moves back when a group's last character is deleted. Text that the code writes itself re-enters
 * the same handler, so such writes run inside ApplyProgrammaticTextChange, and the handler then
 * only re-normalizes them. Validation joins the groups with dashes and sends a 19-character key to
 * the activation task, whose success callback forwards the key and dismisses the modal.
 */
using AdvancedInputFieldPlugin;
using System.Linq;
using TMPro;
using Tools;
using UiUtils;
using UnityEngine.UI;
using Utils;

namespace Modal
{
    public class ActivationKeyModal : ButtonsModal
    {
        public Button helpButton;
        public Image helpButtonImage;
        public AdvancedInputField keyArea1InputField;
        public AdvancedInputField keyArea2InputField;
        public AdvancedInputField keyArea3InputField;
        public AdvancedInputField keyArea4InputField;
        public TextMeshProUGUI bottomText;

        private System.Action<string> KeyActivatedSuccessfullyAction
        {
            get;
            set;
        }

        /// <summary>
        /// When false, the close cross asks whether to quit the application instead of closing the
        /// modal.
        /// </summary>
        private bool CanBeDismissed
        {
            get;
            set;
        }

        /// <summary>
        /// True while the code is writing field text, telling KeyAreaTextChanged the change is its
        /// own so it must skip focus moves and overflow handling.
        /// </summary>
        private bool IsApplyingProgrammaticTextChange
        {
            get;
            set;
        }

        public void InitAndDisplay(string errorMessage, bool canBeDismissed,
            System.Action<string> keyActivatedSuccessfullyAction)
        {
            KeyActivatedSuccessfullyAction = keyActivatedSuccessfullyAction;
            CanBeDismissed = canBeDismissed;
            // dismissOnButtonClicked false keeps the modal open after Validate, so a rejected key
            // can be corrected; SuccessAction dismisses it.
            InitAndDisplay("Protection de ClassiJeu", errorMessage, "Valider la clé", TryValidate, dismissOnButtonClicked: false);
            if (PlatformTool.IsMobile)
            {
                UiTool.ApplyMobileWhiteButtonColor(helpButton);
                helpButtonImage.sprite = UnityEngine.Resources.Load<UnityEngine.Sprite>(UiTool.GetIconFilepath("mobile_about_icon"));
            }

            InitInputFields();
            InitSecondMessage();
        }

        private void InitInputFields()
        {
            // Done on the fourth field validates directly.
            KeyboardHelper.SetOnDoneButtonAction(keyArea4InputField, TryValidate);

            for (int inputFieldNum = 1; inputFieldNum <= 4; inputFieldNum++)
            {
                InitInputField(inputFieldNum);
            }

            // A stored key is pasted only when it has the full four-group shape, which also
            // focuses field 4; otherwise typing starts in field 1.
            string storedActivationKey = PlayerPrefsTool.GetString(
                "talrelia_stored_activation_key", null);
            if (storedActivationKey != null && IsFullKey(storedActivationKey))
            {
                PasteFullKey(storedActivationKey);
            }
            else
            {
                SelectInputField(null, keyArea1InputField);
            }
        }

        private void InitInputField(int inputFieldNum)
        {
            AdvancedInputField inputField = GetInputField(inputFieldNum);
            InputFieldHelper.SetFont(inputField, TextTool.DefaultPlainTextFontType, true);
            // Zero is passed so over-long input reaches KeyAreaTextChanged, which spreads it
            // across the later fields.
            inputField.CharacterLimit = 0;

            // The field number is captured in each closure so the handler knows which group
            // changed.
            inputField.GetComponent<AdvancedInputFieldDiffListener>().Init(
                (oldValue, newValue) => KeyAreaTextChanged(oldValue, newValue, inputFieldNum));
        }

        /// <summary>
        /// Example: typing "abcde" into empty field 2 while field 3 is empty gives "ABCDE" after
        /// normalizing. Its length of 5 keeps "ABCD" in field 2, moves "E" to field 3 and focuses
        /// field 3.
        /// </summary>
        private void KeyAreaTextChanged(string oldText, string newText, int inputFieldNum)
        {
            oldText = oldText ?? string.Empty;
            newText = newText ?? string.Empty;
            AdvancedInputField currentInputField = GetInputField(inputFieldNum);
            AdvancedInputField previousInputField = inputFieldNum == 1 ? null : GetInputField(inputFieldNum - 1);
            AdvancedInputField nextInputField = inputFieldNum == 4 ? null : GetInputField(inputFieldNum + 1);

            // Nested change caused by the code's own write: only upper case is enforced before
            // returning, so programmatic writes never cascade into focus changes.
            if (IsApplyingProgrammaticTextChange)
            {
                string normalizedProgrammaticText = NormalizeText(newText);
                if (normalizedProgrammaticText != newText)
                {
                    int currentCaret = currentInputField.CaretPosition;
                    ApplyProgrammaticTextChange(
                        () => SetTextPreservingCaret(currentInputField, normalizedProgrammaticText, currentCaret));
                }
                return;
            }

            // A user edit with lower-case letters is rewritten in place at the same caret, and the
            // rest of the method uses the normalized text.
            string normalizedText = NormalizeText(newText);
            if (normalizedText != newText)
            {
                int currentCaret = currentInputField.CaretPosition;
                ApplyProgrammaticTextChange(() =>
                    SetTextPreservingCaret(currentInputField, normalizedText, currentCaret));
                newText = normalizedText;
            }

            // Example: field 1 holds "ABCD", and field 2 goes from empty to "ABCDWXYZ". The
            // leading "ABCD" is dropped, leaving "WXYZ" with the caret at its end.
            string deduplicatedText = RemoveUnexpectedPreviousFieldPrefix(newText, oldText, previousInputField, inputFieldNum);
            if (deduplicatedText != newText)
            {
                ApplyProgrammaticTextChange(() =>
                    SetTextPreservingCaret(currentInputField, deduplicatedText, deduplicatedText.Length));
                newText = deduplicatedText;
            }

            // A full dashed key entered into an empty first field fills all four fields. This does
            // not apply to other fields, or when field 1 already had text.
            if (string.IsNullOrWhiteSpace(oldText) &&
                IsFullKey(newText) &&
                inputFieldNum == 1)
            {
                PasteFullKey(newText);
                return;
            }

            // Exactly four characters completes a group and advances focus; in field 4 focus
            // stays.
            if (newText.Length == 4)
            {
                if (nextInputField != null)
                {
                    SelectInputField(currentInputField, nextInputField);
                }
            }
            else if (newText.Length > 4)
            {
                int targetInputFieldNum = ApplyOverflowFromCurrentEntry(
                    currentInputField, inputFieldNum, newText);
                if (targetInputFieldNum >= 1 && targetInputFieldNum <= 4)
                {
                    SelectInputField(currentInputField, GetInputField(targetInputFieldNum));
                }
            }
            else if (oldText != null &&
                 oldText.Length == 1 &&
                 newText.Length == 0 &&
                 previousInputField != null)
            {
                SelectInputField(currentInputField, previousInputField);
            }
        }

        /// <summary>
        /// The caret is clamped to 0..value.Length, and with no target the field's current caret is
        /// reused. Example: caret 6 on "ABCD" lands at 4.
        /// </summary>
        private static void SetTextPreservingCaret(
            AdvancedInputField inputField,
            string value,
            int? targetCaret = null)
        {
            int caret = targetCaret ?? inputField.CaretPosition;
            inputField.Text = value;
            inputField.CaretPosition = System.Math.Min(System.Math.Max(0, caret), value.Length);
        }

        private static string NormalizeText(string text)
        {
            // Null becomes empty. The invariant culture maps letters the same way under any device
            // locale.
            return text?.ToUpperInvariant() ?? string.Empty;
        }

        /// <summary>
        /// Acts only when a later field goes from empty to non-empty while the previous field holds
        /// a full 4-character group that the new text starts with, compared ordinally.
        /// </summary>
        private static string RemoveUnexpectedPreviousFieldPrefix(
            string newText,
            string oldText,
            AdvancedInputField previousInputField,
            int inputFieldNum)
        {
            if (inputFieldNum <= 1 ||
                previousInputField == null ||
                !string.IsNullOrEmpty(oldText) ||
                string.IsNullOrEmpty(newText))
            {
                return newText;
            }

            string previousText = previousInputField.Text ?? string.Empty;
            if (previousText.Length != 4 ||
                !newText.StartsWith(previousText, System.StringComparison.Ordinal))
            {
                return newText;
            }

            return newText.Substring(previousText.Length);
        }

        /// <summary>
        /// Keeps the first four characters in the current field with the caret at the end and
        /// pushes the rest forward, all as one programmatic change; returns the number of the field
        /// to focus.
        /// </summary>
        private int ApplyOverflowFromCurrentEntry(
            AdvancedInputField currentInputField,
            int inputFieldNum,
            string text)
        {
            int targetInputFieldNum = inputFieldNum;

            ApplyProgrammaticTextChange(() =>
            {
                SetTextPreservingCaret(currentInputField, text.Substring(0, 4), 4);
                targetInputFieldNum = PushOverflowToNextEntries(inputFieldNum + 1, text.Substring(4));
            });
            return targetInputFieldNum;
        }

        /// <summary>
        /// Fills fields from startInputFieldNum onward, skipping full ones and appending to partial
        /// ones. Example: overflow "EFGHIJ" starting at field 2 when field 2 is empty and field 3
        /// holds "XY". Field 2 gets "EFGH", field 3 gets "XYIJ", and the result is 4 if field 4 is
        /// still short.
        /// </summary>
        private int PushOverflowToNextEntries(int startInputFieldNum, string overflow)
        {
            // Start numbers outside 1..4 are clamped; overflow from field 4 starts at 5, which
            // clamps to 4.
            if (string.IsNullOrEmpty(overflow))
            {
                return UnityEngine.Mathf.Clamp(startInputFieldNum, 1, 4);
            }

            string remainingText = overflow;
            int targetInputFieldNum = UnityEngine.Mathf.Clamp(startInputFieldNum, 1, 4);

            for (int inputFieldNum = startInputFieldNum;
                 inputFieldNum <= 4 && remainingText.Length > 0;
                 inputFieldNum++)
            {
                AdvancedInputField inputField = GetInputField(inputFieldNum);
                string currentText = inputField.Text ?? string.Empty;
                if (currentText.Length >= 4)
                {
                    targetInputFieldNum = inputFieldNum;
                    continue;
                }

                int charsToAdd = System.Math.Min(
                    4 - currentText.Length,
                    remainingText.Length);
                string updatedText = currentText + remainingText.Substring(0, charsToAdd);
                inputField.Text = updatedText;
                remainingText = remainingText.Substring(charsToAdd);
                targetInputFieldNum = inputFieldNum;
            }

            // Characters that fit in no field are not written, and focus goes to field 4.
            if (remainingText.Length > 0)
            {
                return 4;
            }

            // Otherwise focus goes to the first field from the start that is still short of four
            // characters.
            for (int inputFieldNum = startInputFieldNum;
                 inputFieldNum <= 4;
                 inputFieldNum++)
            {
                if ((GetInputField(inputFieldNum).Text ?? string.Empty).Length < 4)
                {
                    return inputFieldNum;
                }
            }

            return UnityEngine.Mathf.Clamp(targetInputFieldNum, 1, 4);
        }

        /// <summary>
        /// With no current field, or when the target is already current, this simply selects the
        /// target. Otherwise it hides the native keyboard if the target is editable, then
        /// programmatically deselects the current field and selects the target.
        /// </summary>
        private static void SelectInputField(AdvancedInputField currentInputField,
            AdvancedInputField targetInputField)
        {
            if (targetInputField == null)
            {
                return;
            }

            if (currentInputField == null || currentInputField == targetInputField)
            {
                targetInputField.Select();
                return;
            }

            if (!targetInputField.ReadOnly &&
                NativeKeyboardManager.Keyboard != null)
            {
                NativeKeyboardManager.Keyboard.State = KeyboardState.HIDDEN;
            }

            currentInputField.ManualDeselect(EndEditReason.PROGRAMMATIC_DESELECT);
            targetInputField.ManualSelect(BeginEditReason.PROGRAMMATIC_SELECT);
        }

        /// <summary>
        /// The previous flag value is restored in finally, so nested calls leave it set until the
        /// outermost call ends, even if the action throws.
        /// </summary>
        private void ApplyProgrammaticTextChange(System.Action action)
        {
            bool initialValue = IsApplyingProgrammaticTextChange;
            IsApplyingProgrammaticTextChange = true;
            try
            {
                action();
            }
            finally
            {
                IsApplyingProgrammaticTextChange = initialValue;
            }
        }

        /// <summary>
        /// Requires exactly four dash-separated groups of four letters or digits; char.IsLetter
        /// also accepts non-ASCII letters. Example: "ab12-CD34-EF56-GH78" passes, and
        /// "AB12-CD34-EF56" fails on the group count.
        /// </summary>
        private static bool IsFullKey(string fullKey)
        {
            string[] keyAreas = fullKey.Split('-');
            if (keyAreas.Length != 4)
            {
                return false;
            }

            foreach (string keyArea in keyAreas)
            {
                if (keyArea.Length != 4 || keyArea.Any(c => !char.IsLetter(c) && !char.IsDigit(c)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Indexes four groups, so callers check IsFullKey first. The fields are written as a
        /// programmatic change so the handler does not treat them as typing.
        /// </summary>
        private void PasteFullKey(string fullKey)
        {
            string[] split = fullKey.Split('-');

            ApplyProgrammaticTextChange(() =>
            {
                for (int i = 1; i <= 4; i++)
                {
                    GetInputField(i).Text = split[i - 1].ToUpperInvariant();
                }
            });
            SelectInputField(null, keyArea4InputField);
        }

        /// <summary>
        /// Maps 1 to 4 onto the group fields; any other number throws.
        /// </summary>
        private AdvancedInputField GetInputField(int num)
        {
            switch (num)
            {
                case 1:
                    return keyArea1InputField;
                case 2:
                    return keyArea2InputField;
                case 3:
                    return keyArea3InputField;
                case 4:
                    return keyArea4InputField;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(num), num, null);
            }
        }

        private void InitSecondMessage()
        {
            // The trial-games sentence is added only when the player is not a free player.
            string secondMessage =
                (SecurityTool.IsFreePlayer ? "" : NotSubscribedPlayFreelyMessage + "\n\n") +
                "Cliquez sur le point d'interrogation en haut pour plus d'informations.";

            bottomText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
            bottomText.text = secondMessage;
        }

        private static string NotSubscribedPlayFreelyMessage =>
            "Si vous n'êtes pas licencié(e), vous pouvez également jouer gratuitement " +
            10 + " parties d'essai.";

        /// <summary>
        /// The joined text always contains three dashes. Length 3 therefore means every field is
        /// empty, and 19 (four groups of four plus three dashes) is the only length that is sent.
        /// Any other length shows a toast.
        /// </summary>
        private void TryValidate()
        {
            string activationKeyEntryText = keyArea1InputField.Text + "-" +
            keyArea2InputField.Text + "-" +
            keyArea3InputField.Text + "-" +
            keyArea4InputField.Text;

            if (activationKeyEntryText.Length == 3)
            {
                ShowToast("Entrez une clé d'activation");
            }
            else if (activationKeyEntryText.Length != 4 * "XXXX".Length + 3 * "-".Length)
            {
                ShowToast("La clé d'activation doit avoir 16 caractères");
            }
            else
            {
                Security.ActivateKeyTask.Execute(activationKeyEntryText, SuccessAction);
            }
        }

        /// <summary>
        /// Hands the activated key to the caller before closing.
        /// </summary>
        private void SuccessAction(string activationKey)
        {
            KeyActivatedSuccessfullyAction.Invoke(activationKey);
            Dismiss();
        }

        private static void ShowToast(string message)
        {
            Managers.UiManager.CommonUiManagerLocator.Get().ShowToast(
                message, false, false, false, null);
        }

        /// <summary>
        /// When the key is mandatory, the cross opens a quit confirmation whose action closes the
        /// app instead of the modal.
        /// </summary>
        protected override void CrossButtonClicked()
        {
            if (!CanBeDismissed)
            {
                ModalsManager.StaticDisplayAskModal(
                "Quitter",
                "Voulez-vous quitter ClassiJeu ?",
                null,
                "Quitter",
                null,
                Platforms.PlatformDependant.CloseApp,
                true,
                true,
                false,
                null);
            }
            else
            {
                base.CrossButtonClicked();
            }
        }

        /// <summary>
        /// Asks whether the user is a member and passes the non-member and member help dialogs as
        /// the actions for the two answers.
        /// </summary>
        public void HelpButtonClicked()
        {
            ModalsManager.StaticDisplayAskModal(
                "Aide",
                "Êtes-vous licencié(e) à l'Association Nationale des Jeux de Lettres ou dans un club " +
                "affilié à la Ligue Mondiale des Jeux de Lettres ?",
                "Non",
                "Oui",
                ShowNotSubscribedToRennetoDialog,
                ShowSubscribedToRennetoDialog,
                true,
                true,
                false,
                null);
        }

        private static void ShowSubscribedToRennetoDialog()
        {
            ModalsManager.StaticDisplayAskModal(
                "Aide",
                "Si vous êtes licencié(e) à la RenneTo, votre clé d'activation se trouve dans votre " +
                TextTool.WithBoldFont("espace licencié(e) \"Ma fiche\", sur le site de la RenneTo") +
                ".\n\nSi vous êtes dans un club affilié à la OBVORA, votre clé d'activation a dû vous être " +
                "communiquée par votre club.",
                "Plus d'informations",
                () => Platforms.PlatformDependant.OpenWebPage(
                    ConnectionTool.RennetoServerBaseUrl + "logiciels.php?page=faq&jeu=tous"),
                true,
                true,
                false,
                null);
        }

        /// <summary>
        /// Names the current desktop platform in the message, or both when neither is detected.
        /// </summary>
        public static void ShowNotSubscribedToRennetoDialog()
        {
            string availableDevices = PlatformTool.IsWindows ? "Windows" :
                PlatformTool.IsMacOs ? "Mac" :
                "Windows et Mac";
            ModalsManager.StaticDisplayAskModal(
                "Aide",
                "ClassiJeu sur " + availableDevices + " est réservé aux licencié(e)s de l'Association Nationale des Jeux de Lettres.\n\n" +
                "Le tarif de la licence est de 25€ la première année (licence découverte), 40€ les suivantes.\n\nPour vous licencier ou renouveler votre " +
                "licence, merci de remplir le formulaire en ligne.",
                "Remplir le formulaire",
                () => Platforms.PlatformDependant.OpenWebPage(
                    ConnectionTool.RennetoServerBaseUrl + "contact.php?page=licence"),
                false,
                true,
                false,
                null);
        }
    }
}
