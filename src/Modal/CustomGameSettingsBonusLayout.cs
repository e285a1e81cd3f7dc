/*
 * One row of the custom game settings, holding the bonus for playing a given number of letters: a
 * points input field and an enabling toggle. Init reads that letter count's starting points and
 * enabled state from a ScrabbleBonusValues, sets fonts and sizes, attaches listeners, and
 * refreshes colors. The owning modal reads the row back through IsBonusEnabled and BonusValue. The
 * static IntegerInputFieldValueChanged filter is also used by other input fields to keep them
 * digits-only.
 */
using AdvancedInputFieldPlugin;
using System.Linq;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Modal
{
    public class CustomGameSettingsBonusLayout : MonoBehaviour
    {
        public AdvancedInputField bonusLettersPointsInputField;
        public TMPro.TextMeshProUGUI bonusLettersMainText;
        public TMPro.TextMeshProUGUI bonusLettersPointsText;
        public TMPro.TextMeshProUGUI bonusLettersEnablingText;
        public Toggle bonusLettersEnablingToggle;

        /// <summary>
        /// Kept in step with the toggle by its listener, and read by the owner when validating.
        /// </summary>
        public bool IsBonusEnabled { get; set; }

        /// <summary>
        /// An empty field counts as 0; otherwise the text is parsed, and the digit filter limits it
        /// to digits.
        /// </summary>
        public int BonusValue => int.Parse(bonusLettersPointsInputField.Text.Any() ? bonusLettersPointsInputField.Text : "0");

        public void Init(int playedLettersNumber, TalreLia.utils.ScrabbleBonusValues scrabbleBonusValues)
        {
            IsBonusEnabled = scrabbleBonusValues.IsBonusEnabled(playedLettersNumber);
            InitLabels(playedLettersNumber);
            InitInputFields(playedLettersNumber, scrabbleBonusValues);
            InitToggle();
            UpdateUi();
        }

        private void InitLabels(int lettersNumber)
        {
            // On tiny screens the word is abbreviated, so 8 letters gives the short "8 let." form.
            bonusLettersMainText.text = $"{lettersNumber} let{(DeviceTool.IsTinyScreen ? "." : "tres")} jouées :";
            bonusLettersMainText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            bonusLettersPointsText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            bonusLettersEnablingText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            bonusLettersMainText.fontSize = BaseModal.GetMessageFontSize();
            bonusLettersPointsText.fontSize = BaseModal.GetMessageFontSize();
            bonusLettersEnablingText.fontSize = BaseModal.GetMessageFontSize();
        }

        private void InitInputFields(int lettersNumber, TalreLia.utils.ScrabbleBonusValues scrabbleBonusValues)
        {
            InputFieldHelper.SetFont(bonusLettersPointsInputField, TextTool.DefaultPlainTextFontType);
            // The field starts with the configured bonus for this letter count.
            bonusLettersPointsInputField.Text = scrabbleBonusValues.GetBonus(lettersNumber).ToString();
            bonusLettersPointsInputField.TextRenderer.FontSize = BaseModal.GetMessageFontSize();

            // Add the listeners
            bonusLettersPointsInputField.OnValueChanged.RemoveAllListeners();
            bonusLettersPointsInputField.OnValueChanged.AddListener(PointsInputFieldValueChanged);
        }
        private void InitToggle()
        {
            bonusLettersEnablingToggle.GetComponentInChildren<TMPro.TextMeshProUGUI>().fontSize = BaseModal.GetMessageFontSize();
            bonusLettersEnablingToggle.GetComponentInChildren<TMPro.TextMeshProUGUI>().font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            // Set from the value computed in Init, before this row's listener is attached below.
            bonusLettersEnablingToggle.isOn = IsBonusEnabled;

            // Add the listeners
            bonusLettersEnablingToggle.onValueChanged.RemoveAllListeners();
            bonusLettersEnablingToggle.onValueChanged.AddListener(BonusLettersEnablingCheckBoxValueChanged);
        }

        private void PointsInputFieldValueChanged(string value)
        {
            IntegerInputFieldValueChanged(bonusLettersPointsInputField, value);
        }

        /// <summary>
        /// To put in the onValueChanged listeners of an input field
        /// </summary>
        public static void IntegerInputFieldValueChanged(AdvancedInputField inputField, string newTextValue)
        {
            // The text is upper-cased before filtering, but only digits survive, so "1a2" becomes
            // "12".
            string modifiedTextValue = RemoveForbiddenChars(newTextValue.ToUpper());
            // The field is rewritten only when filtering changed something. If that assignment
            // raises the change event again, the second pass finds nothing to remove and stops.
            if (!modifiedTextValue.Equals(newTextValue))
            {
                inputField.Text = modifiedTextValue;
            }
        }

        private static string RemoveForbiddenChars(string text)
        {
            string resp = text;
            // Walking backwards means a removal never shifts characters still to be checked: for
            // "9x9", index 2 stays, index 1 is removed, and index 0 stays.
            for (int i = resp.Length - 1; i >= 0; i--)
            {
                // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
                if (!char.IsDigit(resp[i]))
                {
                    resp = resp.Remove(i, 1);
                }
            }
            return resp;
        }

        private void BonusLettersEnablingCheckBoxValueChanged(bool value)
        {
            IsBonusEnabled = value;
            UpdateUi();
        }


        private void UpdateUi()
        {
            // A disabled row uses the darker disabled color and its input field stops accepting
            // edits, but the toggle stays usable so the row can be re-enabled.
            Color color = IsBonusEnabled ? Colors.DefaultTextColor : Colors.DarkerDisabledTextColor;
            bonusLettersMainText.color = color;
            bonusLettersPointsText.color = color;
            bonusLettersPointsInputField.TextRenderer.Color = color;
            bonusLettersPointsInputField.interactable = IsBonusEnabled;
        }
    }
}
