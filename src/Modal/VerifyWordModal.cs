using Shaders;
using System.Linq;
using UiUtils;
using Tools;
using UnityEngine;
using Utils;
using TMPro;

namespace Modal
{
    /// <summary>
    /// Modal where the challenged word is typed and checked against the dictionary. The first Enter
    /// only shows an instruction, and the result appears on the second Enter.
    /// </summary>
    public class VerifyWordModal : EntryModal
    {
        public RoundedOutlineEffect backgroundOutlineEffect;
        public TextMeshProUGUI bottomText;

        protected override ModalWidth ModalWidth => ModalWidth.PRETTY_WIDE;

        // How many times the user has pressed on Enter key
        private int EnterKeyPressedNumber { get; set; } = 0;

        // Initializes the modal and displays it
        public void InitAndDisplay()
        {
            InitUi();
            InitAndDisplay(
                "Vérifier un mot",
                "Entrez le mot contesté afin de vérifier sa validité",
                null,
                false,
                true,
                false,
                null
            );
        }

        // Initializes UI components
        private void InitUi()
        {
            // Use the standard local font asset (anyway, we will not do numbers in this modal)
            bottomText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            InitEntry();
            Reset();
        }

        // Updates the background color
        private void UpdateBackgroundColor(Color color)
        {
            backgroundOutlineEffect.FillColor = color;
        }

        // Initializes the input field
        private void InitEntry()
        {
            // Listen for value changed event (remove the previous listeners first)
            inputField.OnValueChanged.RemoveAllListeners();
            inputField.OnValueChanged.AddListener(InputFieldValuedChanged);

            // Focus on the input field when everything has been init
            FocusOnInputField();
        }

        // Invoked when a value of the input field has changed
        private void InputFieldValuedChanged(string newValue)
        {
            // Reset state
            Reset();

            // Runs after Reset(), so the shared capitalization handling sees the cleared state.
            CheckWordModal.HandleCapitalizedInputFieldValueChanged(inputField, newValue);
        }

        // Focus the input field
        private void FocusOnInputField()
        {
            inputField.Select();
        }

        // User has pressed on the Enter key
        protected override void EnterKeyPressed()
        {
            // Reset() sets this counter back to zero on every edit, so each new word needs two
            // Enter presses again.
            EnterKeyPressedNumber++;
            if (EnterKeyPressedNumber == 1)
            {
                bottomText.text = "La personne dont le mot est contesté doit vérifier le mot saisi et appuyer sur la touche entrée";
            }
            // Update the info
            else
            {
                // From the second press on, every Enter checks the word again and redraws the
                // result.
                UpdateInfo(inputField.Text);
            }

            // Focus the input field
            ThreadTool.DelayOnMainThread(100, FocusOnInputField);
        }

        // Updates the info text according to the given text
        private void UpdateInfo(string word)
        {
            // An empty field leaves the instruction text and the background unchanged.
            if (string.IsNullOrEmpty(word)) return;

            // Checked against the default dictionary version only, so the result does not depend
            // on any game setting.
            bool isValid = Dawg.WordsList.DoesWordExist(
                word, Constants.DefaultUsedOdsVersion
            );

            UpdateBackgroundColor(GetValidInvalidWordColor(isValid));

            string validityText = "Le mot " + word + " est " + (isValid ? "VALIDE" : "INVALIDE");

            // A valid word costs the challenger 5 points. An invalid one makes the challenged
            // player take back the word.
            string supplementaryText = isValid
                ? "La personne qui a contesté reçoit une pénalité de 5 points"
                : "La personne contestée reprend le mot qu'elle a posé sur la grille";

            string secondParagraph = validityText + "\n\n" + supplementaryText;

            bottomText.text = secondParagraph;
        }

        // Reset the info and the background
        private void Reset()
        {
            EnterKeyPressedNumber = 0;
            UpdateBackgroundColor(CustomBackgroundColor);
            // The Enter prompt only appears once at least two characters are typed. With zero or
            // one character the text is cleared.
            bottomText.text = inputField.Text.Length > 1
                ? "La personne qui conteste doit appuyer sur la touche entrée"
                : "";
        }

        #region Colors

        // Gets the color for a valid or invalid word
        private static Color GetValidInvalidWordColor(bool isValid)
        {
            return Colors.TryParseRgbaColor(isValid ? "#2DF454" : "#FF5959");
        }

        private static Color CustomBackgroundColor => Colors.TryParseRgbaColor("#FFFCBC");
        #endregion
    }
}
