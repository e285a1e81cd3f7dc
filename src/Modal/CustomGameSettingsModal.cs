/*
 * Modal for a custom game mode, choosing how many letters are pulled and the maximum played per
 * turn, each from 7 to 10. It also shows one bonus row per played-letter count from 7 up to the
 * chosen maximum. Starting values come from GameStartModal.TemporaryCustomGameSettings, and the
 * result goes back through ValidateCustomGameSettings or CancelCustomGameSettings. The two
 * dropdowns are kept consistent so the maximum played never exceeds the number pulled. The bonus
 * rows grow or shrink to match that maximum, so the row for n letters sits at index n - 7.
 */
using AdvancedInputFieldPlugin;
using System.Collections.Generic;
using System.Linq;
using Tools;
using UiUtils;
using UnityEngine;

namespace Modal
{
    public class CustomGameSettingsModal : AskModal
    {
        public TMPro.TMP_Dropdown maxPlayedLettersNumberDropdown;
        public TMPro.TMP_Dropdown pulledLettersNumberDropdown;
        public TMPro.TextMeshProUGUI maxLettersText;
        public TMPro.TextMeshProUGUI pulledLettersText;
        public TMPro.TextMeshProUGUI bonusesTitleText;
        public GameObject bonusLayoutsLayout;
        public GameObject customGameSettingsBonusLayoutPrefab;

        /// <summary>
        /// Index i holds the row for 7 + i letters; FillBonusLayout appends and ClearBonusLayout
        /// removes from the end, which keeps that order.
        /// </summary>
        private List<CustomGameSettingsBonusLayout> BonusLayouts { get; set; } = new List<CustomGameSettingsBonusLayout>();
        internal GameStartModal GameStartModal { get; private set; }

        public void InitAndDisplay(GameStartModal gameStartModal)
        {
            GameStartModal = gameStartModal;
            InitUi();
            // Everything is built before the modal is shown, and the cancel action tells the
            // caller before dismissing.
            InitAndDisplay("Configuration du mode de jeu", null, null, "Valider", CancelButtonClicked, ValidateButtonClicked,
                false, true, false, null, LeftOrRight.Default);
        }
        private void InitUi()
        {
            // Rows from an earlier display are destroyed and the list emptied, so a reopened modal
            // starts again from the temporary settings.
            ClearBonusLayouts();
            InitTexts();
            InitGameSettingsDropdowns();
            InitBonusEnabledList();
        }

        private void ClearBonusLayouts()
        {
            foreach (Transform child in bonusLayoutsLayout.transform)
            {
                // Unity's Destroy runs at the end of the frame, but the list is cleared at once so
                // later indexes stay correct.
                Destroy(child.gameObject);
            }
            BonusLayouts.Clear();
        }

        private void CancelButtonClicked()
        {
            GameStartModal.CancelCustomGameSettings();
            Dismiss();
        }

        private void ValidateButtonClicked()
        {
            int maxPlayedLettersNumber = GetDropdownIntValue(maxPlayedLettersNumberDropdown);
            int pulledLettersNumber = GetDropdownIntValue(pulledLettersNumberDropdown);
            // Values outside 7 to 10 show a toast and leave the modal open.
            if (maxPlayedLettersNumber >= 7 && maxPlayedLettersNumber <= 10
                && pulledLettersNumber >= 7 && pulledLettersNumber <= 10)
            {
                // GetScrabbleBonusValues is evaluated here, before Dismiss, so it reads the rows
                // while they still exist.
                GameStartModal.ValidateCustomGameSettings(
                    pulledLettersNumber: pulledLettersNumber,
                    maxPlayedLettersNumber: maxPlayedLettersNumber,
                    scrabbleBonusValues: GetScrabbleBonusValues);
                Dismiss();
                return;
            }
            // Otherwise
            ToastManagerLocator.Get().ShowToast("Les valeurs sélectionnées ne sont pas valides");
        }

        private TalreLia.utils.ScrabbleBonusValues GetScrabbleBonusValues
        {
            get
            {
                // Keyed by letter count, with each value pairing the points and whether that bonus
                // is enabled.
                Dictionary<int, Utils.Pair<int, bool>> bonusesValuesAndEnabling = new Dictionary<int, Utils.Pair<int, bool>>();
                int maxPlayedLettersNumber = GetDropdownIntValue(maxPlayedLettersNumberDropdown);
                int i = 7;
                // Get values of the UI components
                while (i <= maxPlayedLettersNumber)
                {
                    // Relies on the rows matching the dropdown: the row for i letters sits at
                    // index i - 7.
                    CustomGameSettingsBonusLayout bonusLayout = BonusLayouts[i - 7];
                    int bonusValue = bonusLayout.BonusValue;
                    // A bonus counts as enabled only if its points are above zero and its toggle
                    // is on, so a checked row with 0 points is stored as disabled.
                    bonusesValuesAndEnabling.Add(i, new Utils.Pair<int, bool>(bonusLayout.BonusValue, bonusValue > 0 && bonusLayout.IsBonusEnabled));
                    i++;
                }
                // Get values of the other values
                var currentBonusValues = GameStartModal.TemporaryCustomGameSettings.ScrabbleBonusValues;
                // Counts above the chosen maximum have no row, so their values are copied
                // unchanged from the temporary settings. With a maximum of 8, keys 7 and 8 come
                // from rows and keys 9 and 10 are copied, ending with keys 7 to 10.
                while (i <= 10)
                {
                    bonusesValuesAndEnabling.Add(i, new Utils.Pair<int, bool>(currentBonusValues.GetBonus(i), currentBonusValues.IsBonusEnabled(i)));
                    i++;
                }
                return new TalreLia.utils.ScrabbleBonusValues(bonusesValuesAndEnabling);
            }
        }

        /// <summary>
        /// Both lists are 7, 8, 9, 10 and are rebuilt on each access, so option index k stands for
        /// 7 + k.
        /// </summary>
        public static List<int> MaxPlayedLettersItems => GetIntsListBetween(7, 10);
        public static List<int> PulledLettersItems => GetIntsListBetween(7, 10);

        public static int GetDropdownIntValue(TMPro.TMP_Dropdown dropdown)
        {
            // Parses the selected option's label, so options must be plain integers as built in
            // InitGameSettingsDropdowns.
            return int.Parse(dropdown.options[dropdown.value].text);
        }
        private void InitBonusEnabledList()
        {
            // Builds one row per count from 7 up to the maximum already selected, so the dropdowns
            // must be initialised first, as InitUi does.
            FillBonusLayout(7, GetDropdownIntValue(maxPlayedLettersNumberDropdown));
        }

        private void InitTexts()
        {
            maxLettersText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            pulledLettersText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            bonusesTitleText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            maxLettersText.fontSize = BaseModal.GetMessageFontSize();
            pulledLettersText.fontSize = BaseModal.GetMessageFontSize();
            bonusesTitleText.fontSize = BaseModal.GetMessageFontSize();
            maxLettersText.text = $"let{(DeviceTool.IsTinyScreen ? "." : "tres")} jouées sur";
            pulledLettersText.text = $"let{(DeviceTool.IsTinyScreen ? "." : "tres")} tirées";
        }

        private static List<int> GetIntsListBetween(int minValue, int maxValue)
        {
            List<int> resp = new List<int>();
            for (int i = minValue; i <= maxValue; i++)
            {
                resp.Add(i);
            }
            return resp;
        }

        private void InitGameSettingsDropdowns()
        {
            maxPlayedLettersNumberDropdown.itemText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            pulledLettersNumberDropdown.itemText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            maxPlayedLettersNumberDropdown.itemText.fontSize = BaseModal.GetMessageFontSize();
            pulledLettersNumberDropdown.itemText.fontSize = BaseModal.GetMessageFontSize();
            maxPlayedLettersNumberDropdown.ClearOptions();
            pulledLettersNumberDropdown.ClearOptions();
            maxPlayedLettersNumberDropdown.AddOptions(MaxPlayedLettersItems.Select(item => item.ToString()).ToList());
            pulledLettersNumberDropdown.AddOptions(PulledLettersItems.Select(item => item.ToString()).ToList());
            // Each stored setting maps to its option index, so 9 selects index 2.
            maxPlayedLettersNumberDropdown.value = MaxPlayedLettersItems.IndexOf(GameStartModal.TemporaryCustomGameSettings.MaxPlayedLettersNumber);
            pulledLettersNumberDropdown.value = PulledLettersItems.IndexOf(GameStartModal.TemporaryCustomGameSettings.PulledLettersNumber);

            // Add the listeners
            maxPlayedLettersNumberDropdown.onValueChanged.RemoveAllListeners();
            maxPlayedLettersNumberDropdown.onValueChanged.AddListener(MaxPlayedLettersNumberPickerValueChanged);
            pulledLettersNumberDropdown.onValueChanged.RemoveAllListeners();
            pulledLettersNumberDropdown.onValueChanged.AddListener(PulledLettersNumberPickerValueChanged);
        }

        private void FillBonusLayout(int minPlayedLettersNumber, int maxPlayedLettersNumber)
        {
            for (int i = minPlayedLettersNumber; i <= maxPlayedLettersNumber; i++)
            {
                // Each new row is created under bonusLayoutsLayout and starts from the temporary
                // settings, not from edits made in rows removed earlier.
                CustomGameSettingsBonusLayout bonusLayout = InstantiateTool.InstantiatePrefab<CustomGameSettingsBonusLayout>(customGameSettingsBonusLayoutPrefab, bonusLayoutsLayout);
                bonusLayout.Init(i, GameStartModal.TemporaryCustomGameSettings.ScrabbleBonusValues);
                BonusLayouts.Add(bonusLayout);
            }
        }
        private void MaxPlayedLettersNumberPickerValueChanged(int index)
        {
            // Raises the pulled count first if needed, so the maximum played never exceeds the
            // number pulled.
            MaxPlayedLettersNumberDropdownValueChanged(maxPlayedLettersNumberDropdown, pulledLettersNumberDropdown);
            int maxPlayedLetters = GetDropdownIntValue(maxPlayedLettersNumberDropdown);
            // The highest count that currently has a row, so 3 rows gives 9.
            int currentMaxPlayedLetters = 7 + BonusLayouts.Count - 1;
            if (maxPlayedLetters > currentMaxPlayedLetters)
            {
                // Growing from 8 to 10 adds rows for 9 and 10.
                FillBonusLayout(currentMaxPlayedLetters + 1, maxPlayedLetters);
            }
            else if (maxPlayedLetters < currentMaxPlayedLetters)
            {
                // Shrinking removes one row from the end per surplus count, so going from 10 to 8
                // removes the rows for 10 and then 9.
                for (int i = maxPlayedLetters + 1; i <= currentMaxPlayedLetters; i++)
                {
                    ClearBonusLayout(BonusLayouts.Count - 1);
                }
            }
        }
        private void ClearBonusLayout(int index)
        {
            Destroy(BonusLayouts[index].gameObject);
            BonusLayouts.RemoveAt(index);
        }


        public static void MaxPlayedLettersNumberDropdownValueChanged(TMPro.TMP_Dropdown maxPlayedLettersNumberDropdown,
            TMPro.TMP_Dropdown pulledLettersNumberDropdown)
        {
            int maxPlayedLettersNumber = GetDropdownIntValue(maxPlayedLettersNumberDropdown);
            int pulledLettersNumber = GetDropdownIntValue(pulledLettersNumberDropdown);
            // A maximum of 9 with 8 pulled sets pulled to 9. That change runs the pulled listener,
            // which finds pulled equal to the maximum and does nothing.
            if (maxPlayedLettersNumber > pulledLettersNumber)
            {
                pulledLettersNumberDropdown.value = PulledLettersItems.IndexOf(maxPlayedLettersNumber);
            }
        }

        private void PulledLettersNumberPickerValueChanged(int index)
        {
            PulledLettersNumberDropdownValueChanged(maxPlayedLettersNumberDropdown, pulledLettersNumberDropdown);
        }

        public static void PulledLettersNumberDropdownValueChanged(TMPro.TMP_Dropdown maxPlayedLettersNumberDropdown,
            TMPro.TMP_Dropdown pulledLettersNumberDropdown)
        {
            int maxPlayedLettersNumber = GetDropdownIntValue(maxPlayedLettersNumberDropdown);
            int pulledLettersNumber = GetDropdownIntValue(pulledLettersNumberDropdown);
            // Lowering pulled below the maximum lowers the maximum too, so pulled 8 with a maximum
            // of 10 sets the maximum to 8. That change runs
            // MaxPlayedLettersNumberPickerValueChanged, which removes the extra bonus rows.
            if (pulledLettersNumber < maxPlayedLettersNumber)
            {
                maxPlayedLettersNumberDropdown.value = MaxPlayedLettersItems.IndexOf(pulledLettersNumber);
            }
        }
    }
}
