/*
 * Runs a word-checking modal: each edit of the input field is cleaned to upper-case A–Z and '?',
 * checked against word lists 8 and 9, and shown with a colour, a validity icon and, where allowed,
 * a definition. The same edit cancels any running lookups and, after a short delay, schedules five
 * background searches (anagrams, anagrams plus one letter, anagrams minus one letter, front
 * extensions and back extensions). Each search first calls its Started method to show a spinner,
 * then its Update*Layout method, which clears the section and builds rows of clickable word
 * buttons. Layout heights are recomputed from the section child counts after every change, so
 * sections must be cleared and filled through ClearLayout and CreateLines. Dismiss cancels all
 * pending work before the modal closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dawg;
using Definitions;
using Managers.UiManager;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Modal
{
    /// <summary>
    /// Each of the five sections has a matching set of fields: a line layout, a title button, an
    /// expand/shrink icon, a spinner icon, a title text and two rounded backgrounds; the methods
    /// below always handle the five sets in parallel.
    /// </summary>
    public class CheckWordModal : EntryModal
    {
        /// <summary>
        /// Holds the decorated definition, and UpdateValidityAndInsertTirageButton may also append
        /// a coloured validity status to it.
        /// </summary>
        public TMPro.TextMeshProUGUI definitionText;
        public GameObject anagramsLayouts;

        /// <summary>
        /// Containers for the rows of word buttons; a section counts as expanded when its container
        /// is active, and ComputeLayoutHeight reads their child counts.
        /// </summary>
        public GameObject anagramsLinesLayout;
        public GameObject anagramsPlusOneLinesLayout;
        public GameObject anagramsMinusOneLinesLayout;
        public GameObject frontExtensionsLinesLayout;
        public GameObject backExtensionsLinesLayout;

        public Button anagramsButton;
        public Button anagramsPlusOneButton;
        public Button anagramsMinusOneButton;
        public Button frontExtensionsButton;
        public Button backExtensionsButton;

        /// <summary>
        /// The plain icons show expand or shrink state; Started methods hide them and show the
        /// matching progress icon, and Ended methods swap them back.
        /// </summary>
        public Image anagramsIconImage;
        public Image anagramsPlusOneIconImage;
        public Image anagramsMinusOneIconImage;
        public Image frontExtensionsIconImage;
        public Image backExtensionsIconImage;
        public Image anagramsProgressIconImage;
        public Image anagramsPlusOneProgressIconImage;
        public Image anagramsMinusOneProgressIconImage;
        public Image frontExtensionsProgressIconImage;
        public Image backExtensionsProgressIconImage;

        public TMPro.TextMeshProUGUI anagramsTitleText;
        public TMPro.TextMeshProUGUI anagramsPlusOneTitleText;
        public TMPro.TextMeshProUGUI anagramsMinusOneTitleText;
        public TMPro.TextMeshProUGUI frontExtensionsTitleText;
        public TMPro.TextMeshProUGUI backExtensionsTitleText;

        /// <summary>
        /// On the title backgrounds, squareBottomCorners is true while the section below is
        /// expanded, so the title joins its content visually.
        /// </summary>
        public Shaders.RoundedOutlineEffect anagramsRoundedBackground;
        public Shaders.RoundedOutlineEffect anagramsPlusOneRoundedBackground;
        public Shaders.RoundedOutlineEffect anagramsMinusOneRoundedBackground;
        public Shaders.RoundedOutlineEffect frontExtensionsRoundedBackground;
        public Shaders.RoundedOutlineEffect backExtensionsRoundedBackground;

        public Shaders.RoundedOutlineEffect anagramsLinesLayoutRoundedBackground;
        public Shaders.RoundedOutlineEffect anagramsPlusOneLinesLayoutRoundedBackground;
        public Shaders.RoundedOutlineEffect anagramsMinusOneLinesLayoutRoundedBackground;
        public Shaders.RoundedOutlineEffect frontExtensionsLinesLayoutRoundedBackground;
        public Shaders.RoundedOutlineEffect backExtensionsLinesLayoutRoundedBackground;

        /// <summary>
        /// Needs a CanvasGroup component, since its alpha is set in
        /// UpdateValidityAndInsertTirageButton.
        /// </summary>
        public Image wordValidityImage;

        /// <summary>
        /// Shown only when a base tirage was given and the field holds no word to check.
        /// </summary>
        public Button insertTirageButton;
        public Image insertTirageButtonImage;

        /// <summary>
        /// Word passed at opening; null means the modal opens with an empty field.
        /// </summary>
        private string Word { get; set; }
        /// <summary>
        /// Starts with a live source so the first Cancel in UpdateAnagramsInfo or Dismiss has
        /// something to cancel; it is replaced on each new lookup.
        /// </summary>
        private CancellationTokenSource RetrieveInfoSchedulingCancellationToken { get; set; } = new CancellationTokenSource();
        /// <summary>
        /// Set once in InitAndDisplay; when null, the insert-tirage button never appears.
        /// </summary>
        private string BaseTirage { get; set; }
        /// <summary>
        /// Delay handed to InvokeTool before the five searches start; set to 0 on opening with a
        /// word and on an anagram click, otherwise reset to 1 after each scheduling.
        /// </summary>
        private int TriggerTaskDelayTimeSec { get; set; }

        /// <summary>
        /// Kept so that a newer lookup or Dismiss can cancel the tasks still running for an older
        /// word.
        /// </summary>
        private RetrieveDefinitionTask RetrieveDefinitionTask { get; set; }
        private RetrieveAnagramsTask RetrieveAnagramsTask { get; set; }
        private RetrieveAnagramsPlusOneTask RetrieveAnagramsPlusOneTask { get; set; }
        private RetrieveAnagramsMinusOneTask RetrieveAnagramsMinusOneTask { get; set; }
        private RetrieveExtensionsTask RetrieveFrontExtensionsTask { get; set; }
        private RetrieveExtensionsTask RetrieveBackExtensionsTask { get; set; }

        /// <summary>
        /// Used both as the width of the identifier column in a row and as the width subtracted
        /// from the space left for buttons, so both must stay equal.
        /// </summary>
        private const int IdentifierColumnWidth = 40;

        /// <summary>
        /// Caps the number of word buttons per section; after that, one "[...]" button ends the
        /// section. ComputeLayoutHeight also uses it as the per-row height.
        /// </summary>
        private const int MaxWordsNumberInSection = 30;

        public GameObject anagramsLineLayoutPrefab;
        public GameObject anagramsIdentifierPrefab;
        public GameObject anagramButtonPrefab;
        public GameObject soloTextPrefab;

        /// <summary>
        /// Padding around each word button; its horizontal total is subtracted when computing both
        /// column count and button width.
        /// </summary>
        private static readonly Thickness AnagramButtonPadding = new Thickness(5, 0);

        /// <summary>
        /// Opens the modal, optionally prefilled with word; baseTirage enables the insert-tirage
        /// button.
        /// </summary>
        public void InitAndDisplay(string baseTirage, string word, UiUtils.LeftOrRight displayToTheLeftOrRight = UiUtils.LeftOrRight.Default)
        {
            // Both fields must be set before InitUi, which reads Word to decide between an empty
            // field and a prefilled one.
            BaseTirage = baseTirage;
            Word = word;
            InitUi();

            const string titleStr = "Vérifier un mot";
            InitAndDisplay(titleStr, null, null, null, null, null, word, false, true, displayToTheLeftOrRight);

            if (Word != null)
            {
                TriggerTaskDelayTimeSec = 0; // To avoid a delay right after the creation of this modal
                // UpdateInfo schedules the searches with the zero delay and then resets the delay
                // to 1, so only this first lookup runs at once.
                UpdateInfo(Word);
            }

            // When a word was passed on mobile, the field is unselected after setup so it does not
            // stay focused.
            if (PlatformTool.IsMobile && !string.IsNullOrWhiteSpace(word))
                UiUtils.InputFieldTool.Unselect();
        }

        /// <summary>
        /// Collapses and resets every section, then either shows the empty-field state or writes
        /// Word into the field with the caret at its end.
        /// </summary>
        private void InitUi()
        {
            InitDefinitionAndVocLevelTexts();
            InitAnagramsLayout();
            InitIcons();
            if (Word == null)
            {
                // With no word, later typing waits for the normal delay before searches start.
                ResetTriggerTaskDelayTimeMs();
                UpdateValidityAndInsertTirageButton();
            }
            else
            {
                // Caret at Word.Length puts it after the last letter, e.g. 4 for "CHAT".
                inputField.Text = Word;
                inputField.CaretPosition = Word.Length;
            }
            // Runs after the text is assigned, and clears earlier listeners first so reopening the
            // modal never leaves two handlers on the same field.
            InitInputField();
        }

        /// <summary>
        /// All five icons start as expand icons in the enabled colour, matching the collapsed
        /// sections.
        /// </summary>
        private void InitIcons()
        {
            SetIcon(anagramsIconImage, true);
            SetIcon(anagramsPlusOneIconImage, true);
            SetIcon(anagramsMinusOneIconImage, true);
            SetIcon(frontExtensionsIconImage, true);
            SetIcon(backExtensionsIconImage, true);
        }

        /// <summary>
        /// Rotates the five spinners each frame; hidden spinners are rotated too, so they are
        /// already turning when a search shows them.
        /// </summary>
        protected void Update()
        {
            MakeProgressIconsSpin();
        }

        private void MakeProgressIconsSpin()
        {
            UiTool.RotateProgressIcon(anagramsProgressIconImage);
            UiTool.RotateProgressIcon(anagramsPlusOneProgressIconImage);
            UiTool.RotateProgressIcon(anagramsMinusOneProgressIconImage);
            UiTool.RotateProgressIcon(frontExtensionsProgressIconImage);
            UiTool.RotateProgressIcon(backExtensionsProgressIconImage);
        }

        /// <summary>
        /// The definition stays hidden until UpdateDefinition or UpdateDefinitionLayout has
        /// something to show.
        /// </summary>
        private void InitDefinitionAndVocLevelTexts()
        {
            definitionText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            definitionText.fontSize = 26;
            definitionText.gameObject.SetActive(false);
        }

        private void InitInputField()
        {
            // Sets the field font before text is entered.
            InputFieldHelper.SetFont(inputField, TextTool.DefaultPlainTextFontType, true);
            // Listeners are replaced rather than added so that repeated setup keeps exactly one
            // handler.
            inputField.OnValueChanged.RemoveAllListeners();
            inputField.OnValueChanged.AddListener(WordInputFieldValuedChanged);
            if (PlatformTool.IsMobile) inputField.PlaceHolderText = "Chercher un mot";
        }

        /// <summary>
        /// Every section starts collapsed, with the "Aucun..." placeholders that ResetAnagrams
        /// writes for a null joker count.
        /// </summary>
        private void InitAnagramsLayout()
        {
            anagramsLinesLayout.SetActive(false);
            anagramsPlusOneLinesLayout.SetActive(false);
            anagramsMinusOneLinesLayout.SetActive(false);
            frontExtensionsLinesLayout.SetActive(false);
            backExtensionsLinesLayout.SetActive(false);

            InitTitleButtons();
            InitLineLayouts();

            ResetAnagrams(null);
            // When extra dictionary information is not allowed, all five title buttons are made
            // non-interactive and greyed out.
            if (!CanConsultAdditionalInfo)
                DisableAllLayouts();
        }

        /// <summary>
        /// On mobile only, title buttons and section backgrounds get white styling; desktop keeps
        /// the prefab look.
        /// </summary>
        private void InitTitleButtons()
        {
            if (PlatformTool.IsMobile)
            {
                UiTool.ApplyMobileWhiteButtonColor(anagramsButton);
                UiTool.ApplyMobileWhiteButtonColor(anagramsPlusOneButton);
                UiTool.ApplyMobileWhiteButtonColor(anagramsMinusOneButton);
                UiTool.ApplyMobileWhiteButtonColor(frontExtensionsButton);
                UiTool.ApplyMobileWhiteButtonColor(backExtensionsButton);
            }
        }

        private void InitLineLayouts()
        {
            if (PlatformTool.IsMobile)
            {
                anagramsLinesLayoutRoundedBackground.FillColor = Color.white;
                anagramsPlusOneLinesLayoutRoundedBackground.FillColor = Color.white;
                anagramsMinusOneLinesLayoutRoundedBackground.FillColor = Color.white;
                frontExtensionsLinesLayoutRoundedBackground.FillColor = Color.white;
                backExtensionsLinesLayoutRoundedBackground.FillColor = Color.white;
            }
        }

        /// <summary>
        /// Each of the five click handlers passes its own layout, icon and background to
        /// SwitchInfoButtonState.
        /// </summary>
        public void AnagramsButtonClicked()
        {
            SwitchInfoButtonState(anagramsLinesLayout, anagramsIconImage, 
                anagramsRoundedBackground);
        }

        public void AnagramsPlusOneButtonClicked()
        {
            SwitchInfoButtonState(anagramsPlusOneLinesLayout, anagramsPlusOneIconImage, 
                anagramsPlusOneRoundedBackground);
        }

        public void AnagramsMinusOneButtonClicked()
        {
            SwitchInfoButtonState(anagramsMinusOneLinesLayout, anagramsMinusOneIconImage, 
                anagramsMinusOneRoundedBackground);
        }

        public void FrontExtensionsButtonClicked()
        {
            SwitchInfoButtonState(frontExtensionsLinesLayout, frontExtensionsIconImage, 
                frontExtensionsRoundedBackground);
        }

        public void BackExtensionsButtonClicked()
        {
            SwitchInfoButtonState(backExtensionsLinesLayout, backExtensionsIconImage, 
                backExtensionsRoundedBackground);
        }

        /// <summary>
        /// Toggles one section: an expanded section is collapsed; a collapsed one is expanded, and
        /// on phones all five are collapsed first so at most one stays open.
        /// </summary>
        private void SwitchInfoButtonState(GameObject columnsLayout, Image icon, 
            Shaders.RoundedOutlineEffect roundedOutlineEffect)
        {
            if (columnsLayout.activeInHierarchy)
                ShrinkLayout(columnsLayout, icon, roundedOutlineEffect);
            else
            {
                if (PlatformTool.IsPhone)
                {
                    ShrinkLayout(anagramsLinesLayout, anagramsIconImage, 
                        roundedOutlineEffect);
                    ShrinkLayout(anagramsPlusOneLinesLayout, anagramsPlusOneIconImage, 
                        roundedOutlineEffect);
                    ShrinkLayout(anagramsMinusOneLinesLayout, anagramsMinusOneIconImage, 
                        roundedOutlineEffect);
                    ShrinkLayout(frontExtensionsLinesLayout, frontExtensionsIconImage, 
                        roundedOutlineEffect);
                    ShrinkLayout(backExtensionsLinesLayout, backExtensionsIconImage, 
                        roundedOutlineEffect);
                }

                ExpandLayout(columnsLayout, icon, roundedOutlineEffect);
            }
            // Expanding or collapsing changes content height, so the modal size and scroll limits
            // are recomputed after each toggle.
            AdjustSize();
            RefreshScrollClamp();
        }

        /// <summary>
        /// expandIcon true shows the expand sprite, used while the section is collapsed; isEnabled
        /// false draws it in the disabled colour.
        /// </summary>
        private static void SetIcon(Image icon, bool expandIcon, 
            bool isEnabled = true)
        {
            icon.sprite = LoadShrinkExpandSprite(expandIcon);
            icon.color = isEnabled ? Color.black : Colors.DisabledButtonColor;
        }

        /// <summary>
        /// Picks one of four sprites by state and platform and loads it from Resources on each
        /// call.
        /// </summary>
        private static Sprite LoadShrinkExpandSprite(bool expandIcon)
        {
            const string desktopExpandIconName = "expand_anagrams_button_background";
            const string mobileExpandIconName = "mobile_expand_anagrams_icon";
            const string desktopShrinkIconName = "shrink_icon";
            const string mobileShrinkIconName = "mobile_shrink_anagrams_icon";
            var iconName = expandIcon
                ? PlatformTool.IsMobile ? mobileExpandIconName : desktopExpandIconName
                : PlatformTool.IsMobile ? mobileShrinkIconName : desktopShrinkIconName;
            return Resources.Load<Sprite>(UiTool.GetIconFilepath(iconName));
        }

        /// <summary>
        /// The cleaned text, not the raw input, is what gets looked up, so rejected characters
        /// never reach the word lists.
        /// </summary>
        private void WordInputFieldValuedChanged(string newValue)
        {
            var word = HandleCapitalizedInputFieldValueChanged(inputField, newValue);
            UpdateInfo(word);
        }

        /// <summary>
        /// Column counts depend on the modal width, so a size change reruns the whole lookup for
        /// the current text.
        /// </summary>
        public override void OnSizeUpdated()
        {
            base.OnSizeUpdated();
            UpdateInfo(inputField.Text);
        }

        /// <summary>
        /// Rewrites the field with the sanitized text and keeps the caret at the same logical spot
        /// by shifting it left once for each character removed before it.
        /// </summary>
        public static string HandleCapitalizedInputFieldValueChanged(
            AdvancedInputFieldPlugin.AdvancedInputField inputField, string newValue)
        {
            var oldCaret = inputField.CaretPosition;
            var sanitized = SanitizeAndCount(newValue, oldCaret, out var removedBeforeCaret);
            // E.g. raw "ab1c" with the caret at 3: the '1' at index 2 is before the caret, so the
            // text becomes "ABC" and the caret moves to 2, between B and C.
            var newCaret = Math.Max(0, oldCaret - removedBeforeCaret);
            inputField.Text = sanitized;
            // Clamped so the caret can never point past the end of the shorter text.
            inputField.CaretPosition = Math.Min(newCaret, sanitized.Length);
            return sanitized;
        }

        /// <summary>
        /// Central refresh for a word: colours the field text, updates definition and validity,
        /// then reschedules the section searches.
        /// </summary>
        private void UpdateInfo(string word)
        {
            // Stay null for an empty word, which makes UpdateValidityAndInsertTirageButton show
            // the no-word state.
            bool? existsInOds8 = default, existsInLastOds = default;
            // A null word would throw here; every caller passes text from the field, BaseTirage or
            // a non-null Word.
            if (word.Any())
            {
                existsInOds8 = WordsList.DoesWordExist(word, 8);
                existsInLastOds = WordsList.DoesWordExist(word, 9);
                // E.g. a word absent from list 8 but present in list 9 gets the added colour;
                // present in 8 and absent from 9 gets the suppressed colour; absent from 9
                // otherwise gets the invalid colour.
                var addedInLastOds = existsInOds8 == false && existsInLastOds == true;
                var suppressedFromLastOds = existsInOds8 == true && existsInLastOds == false;
                inputField.TextRenderer.Color =
                    addedInLastOds
                        ? Colors.WordAddedInOdsTextColor
                        : suppressedFromLastOds
                            ? Colors.WordSuppressedFromOdsTextColor
                            : existsInLastOds != true
                                ? Colors.WordIsNotValidTextColor
                                : Colors.WordIsValidTextColor;
            }

            // The definition is written before validity because the validity step appends its
            // status to the definition text as it stands.
            if (CanConsultAdditionalInfo) 
                UpdateDefinition(existsInOds8, existsInLastOds, word);
            UpdateValidityAndInsertTirageButton(existsInOds8, existsInLastOds);
            // Text and icons have changed, so the scroll limits are refreshed before the searches
            // are scheduled.
            RefreshScrollClamp();

            UpdateAnagramsInfo(word);
        }

        /// <summary>
        /// Read from the UI manager each time it is used, so a change in that setting applies on
        /// the next lookup.
        /// </summary>
        private static bool CanConsultAdditionalInfo => CommonUiManagerLocator.Get()
            .CanConsultAdditionalDictionaryInfo;

        /// <summary>
        /// Shows a definition for a word in list 9, a removal notice on desktop for a word only in
        /// list 8, and otherwise an empty or hidden definition.
        /// </summary>
        private void UpdateDefinition(bool? existsInPreviousOds, bool? existsInLastOds, string baseWord)
        {
            // We cancel the previous task in any cases
            RetrieveDefinitionTask?.Cancel();

            var disableDefinitionText = false;
            if (WordsDefinitions.CanRetrieveAssetsDef())
            {
                // A word valid in list 9 gets its definition from a background task whose callback
                // fills the layout; a word present only in list 8 gets a fixed notice instead,
                // empty on mobile.
                if (existsInLastOds == true)
                {
                    RetrieveDefinitionTask = new RetrieveDefinitionTask();
                    RetrieveDefinitionTask.Execute(baseWord, (word, decoratedDefinition) =>
                    {
                        UpdateDefinitionLayout(word, decoratedDefinition);
                    });
                }
                else if (existsInPreviousOds == true && existsInLastOds == false)
                    UpdateDefinitionLayout(baseWord, PlatformTool.IsMobile 
                        ? "" : "&&Le mot " + baseWord + " a été supprimé dans l'ODS " 
                        + 9 + ".&&");
                else
                {
                    // Neither list holds the word: mobile still shows the bare word, desktop hides
                    // the text.
                    if (PlatformTool.IsMobile)
                        UpdateDefinitionLayout(baseWord, "");
                    else disableDefinitionText = true;
                }
            }
            else
                disableDefinitionText = true;

            // The text is also emptied so the validity status appended next does not follow an old
            // definition.
            if (disableDefinitionText)
            {
                definitionText.gameObject.SetActive(false);
                definitionText.text = "";
            }
        }

        /// <summary>
        /// Shows the text when there is a definition, or on mobile when the word has no '?' joker;
        /// with no definition, mobile shows the word itself and desktop shows nothing.
        /// </summary>
        private void UpdateDefinitionLayout(string baseWord, string decoratedDefinition)
        {
            // E.g. on mobile "CH?T" with an empty definition is hidden, while "CHAT" with an empty
            // definition shows "CHAT".
            var hasDefinition = decoratedDefinition.Any();
            var showDefinition = hasDefinition 
                || PlatformTool.IsMobile && !baseWord.Contains("?");
            definitionText.gameObject.SetActive(showDefinition);
            definitionText.text = !hasDefinition
                ? PlatformTool.IsMobile ? baseWord : "" 
                : TextTool.MakeBoldAndItalicAndRed(decoratedDefinition);
        }

        /// <summary>
        /// Cancels the previous searches and their pending schedule, sets section placeholders from
        /// the joker count, then schedules the five searches after TriggerTaskDelayTimeSec.
        /// </summary>
        private void UpdateAnagramsInfo(string baseWord)
        {
            TryCancelAnagramTasks();
            // Cancelling the token handed to the previous scheduling is what lets fast typing
            // start searches only for the last text.
            RetrieveInfoSchedulingCancellationToken.Cancel();
            RetrieveInfoSchedulingCancellationToken = new CancellationTokenSource();

            // Null stands for a blank word; otherwise it is the number of '?' characters, e.g. 2
            // for "A?B?".
            int? jokersNumber =string.IsNullOrWhiteSpace(baseWord) 
                ? (int?) null : baseWord.Count(c => c == '?');
            // Counts above 2 still reset the sections, but DoRetrieveAnagrams starts no search.
            if (jokersNumber > 2)
                ToastManagerLocator.Get().ShowToast("Limitez le nombre de jokers à 2");

            ResetAnagrams(jokersNumber);
            
            // Runs after the delay and starts only the searches that fit the joker count.
            void DoRetrieveAnagrams()
            {
                // A null count fails this lifted comparison, so a blank word starts nothing.
                if (jokersNumber < 3)
                {
                    // The anagram and plus-one tasks get jokers as spaces; the minus-one and
                    // extension tasks only run with no jokers and get the word unchanged.
                    var baseWord1 = baseWord.Replace("?", " ");
                    // Plain anagrams need at least two letters.
                    if (baseWord.Length > 1)
                    {
                        RetrieveAnagramsTask = new RetrieveAnagramsTask();
                        RetrieveAnagramsTask.Execute(RetrieveAnagramsStarted, UpdateAnagramsLayout, baseWord1);
                    }

                    RetrieveAnagramsPlusOneTask = new RetrieveAnagramsPlusOneTask();
                    RetrieveAnagramsPlusOneTask.Execute(RetrieveAnagramsPlusOneStarted, 
                        anagramsPlusOneMap => UpdateAnagramsPlusOneLayout(anagramsPlusOneMap), 
                        baseWord1);

                    // Minus-one anagrams need at least three letters and no joker, e.g. "CHAT"
                    // qualifies but "AB" and "CH?T" do not.
                    if (jokersNumber == 0 && baseWord.Length > 2)
                    {
                        RetrieveAnagramsMinusOneTask = new RetrieveAnagramsMinusOneTask();
                        RetrieveAnagramsMinusOneTask.Execute(RetrieveAnagramsMinusOneStarted, 
                            anagramsMinusOneMap => UpdateAnagramsMinusOneLayout(anagramsMinusOneMap), 
                            baseWord);
                    }

                    // Extensions are searched only for words without jokers, in both directions.
                    if (jokersNumber == 0)
                    {
                        RetrieveFrontExtensionsTask = new RetrieveExtensionsTask();
                        RetrieveFrontExtensionsTask.Execute(RetrieveFrontExtensionsStarted, 
                            extensions => UpdateExtensionsLayout(true, extensions), 
                            baseWord, true);
                        
                        RetrieveBackExtensionsTask = new RetrieveExtensionsTask();
                        RetrieveBackExtensionsTask.Execute(RetrieveBackExtensionsStarted, 
                            extensions => UpdateExtensionsLayout(false, extensions), 
                            baseWord, false);
                    }
                }
            }

            // An empty field schedules nothing and leaves the "Aucun..." placeholders set by
            // ResetAnagrams.
            if (baseWord.Length > 0)
            {
                RetrieveInfoSchedulingCancellationToken = new CancellationTokenSource();
                InvokeTool.Invoke(this, DoRetrieveAnagrams,
                    TriggerTaskDelayTimeSec, RetrieveInfoSchedulingCancellationToken);
                // Later edits wait the normal delay, even after a zero-delay lookup.
                ResetTriggerTaskDelayTimeMs();
            }
        }

        /// <summary>
        /// Empties every section and puts back the plain icons; a null count writes "Aucun..."
        /// texts, any other count writes "Recherche..." and adjusts which sections are open and
        /// enabled.
        /// </summary>
        private void ResetAnagrams(int? jokersNumber)
        {
            ClearLayout(anagramsLinesLayout);
            ClearLayout(anagramsPlusOneLinesLayout);
            ClearLayout(anagramsMinusOneLinesLayout);
            ClearLayout(frontExtensionsLinesLayout);
            ClearLayout(backExtensionsLinesLayout);
            anagramsIconImage.gameObject.SetActive(true);
            anagramsPlusOneIconImage.gameObject.SetActive(true);
            anagramsMinusOneIconImage.gameObject.SetActive(true);
            frontExtensionsIconImage.gameObject.SetActive(true);
            backExtensionsIconImage.gameObject.SetActive(true);
            anagramsProgressIconImage.gameObject.SetActive(false);
            anagramsPlusOneProgressIconImage.gameObject.SetActive(false);
            anagramsMinusOneProgressIconImage.gameObject.SetActive(false);
            frontExtensionsProgressIconImage.gameObject.SetActive(false);
            backExtensionsProgressIconImage.gameObject.SetActive(false);
            AddSoloTextView(anagramsLinesLayout, jokersNumber == null 
                ? "Aucune anagramme" : "Recherche...");
            AddSoloTextView(anagramsPlusOneLinesLayout, jokersNumber == null 
                ? "Aucune anagramme +1" : "Recherche...");
            AddSoloTextView(anagramsMinusOneLinesLayout, jokersNumber == null 
                ? "Aucune anagramme -1" : "Recherche...");
            AddSoloTextView(frontExtensionsLinesLayout, jokersNumber == null 
                ? "Aucun préfixe" : "Recherche...");
            AddSoloTextView(backExtensionsLinesLayout, jokersNumber == null 
                ? "Aucun suffixe" : "Recherche...");

            // With a count, sections that cannot run for it are collapsed and disabled; e.g. one
            // joker keeps anagrams and plus-one enabled but collapses and disables minus-one and
            // both extension sections.
            if (jokersNumber != null)
            {
                // More than two jokers collapses every section, since no search will start.
                if (jokersNumber > 0)
                {
                    if (jokersNumber > 2)
                    {
                        ShrinkLayout(anagramsLinesLayout, anagramsIconImage,
                            anagramsRoundedBackground);
                        ShrinkLayout(anagramsPlusOneLinesLayout, anagramsPlusOneIconImage,
                            anagramsPlusOneRoundedBackground);
                    }

                    ShrinkLayout(anagramsMinusOneLinesLayout, anagramsMinusOneIconImage,
                        anagramsMinusOneRoundedBackground);
                    ShrinkLayout(frontExtensionsLinesLayout, frontExtensionsIconImage,
                        frontExtensionsRoundedBackground);
                    ShrinkLayout(backExtensionsLinesLayout, backExtensionsIconImage,
                        backExtensionsRoundedBackground);
                }

                // Each section is also disabled when extra dictionary information is not allowed,
                // whatever the joker count.
                SetLayoutEnabled(anagramsButton, anagramsLinesLayout, 
                    anagramsIconImage, anagramsTitleText, 
                    jokersNumber <= 2 && CanConsultAdditionalInfo);
                SetLayoutEnabled(anagramsPlusOneButton, anagramsPlusOneLinesLayout, 
                    anagramsPlusOneIconImage, anagramsPlusOneTitleText, 
                    jokersNumber <= 2 && CanConsultAdditionalInfo);
                SetLayoutEnabled(anagramsMinusOneButton, anagramsMinusOneLinesLayout, 
                    anagramsMinusOneIconImage, anagramsMinusOneTitleText, 
                    jokersNumber == 0 && CanConsultAdditionalInfo);
                SetLayoutEnabled(frontExtensionsButton, frontExtensionsLinesLayout, 
                    frontExtensionsIconImage, frontExtensionsTitleText, 
                    jokersNumber == 0 && CanConsultAdditionalInfo);
                SetLayoutEnabled(backExtensionsButton, backExtensionsLinesLayout, 
                    backExtensionsIconImage, backExtensionsTitleText, 
                    jokersNumber == 0 && CanConsultAdditionalInfo);
                // Collapsing can change the content height, so the modal is resized here.
                AdjustSize();
            }
            RefreshScrollClamp();
        }

        /// <summary>
        /// Children are detached before Destroy because Unity destroys objects only at the end of
        /// the frame; detaching makes childCount drop at once, which the height computation relies
        /// on.
        /// </summary>
        private static void ClearLayout(GameObject parent)
        {
            // Iterating from the last child keeps the indices of the remaining children valid
            // while each one is detached.
            for (var i = parent.transform.childCount - 1; i >= 0; i--)
            {
                var child = parent.transform.GetChild(i);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }
        
        /// <summary>
        /// Adds one grey line of text, such as a "Recherche..." or "Aucun..." message, as the only
        /// visible content of a section.
        /// </summary>
        private void AddSoloTextView(GameObject baseLayout, string text)
        {
            var soloText = InstantiateTool.InstantiatePrefab<TMPro.TextMeshProUGUI>(soloTextPrefab, baseLayout);
            soloText.text = text;
            soloText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            soloText.fontSize = 26;
            soloText.color = Colors.MiddleGrayColor;
        }

        /// <summary>
        /// Collapsing also restores the expand icon and rounds the title's bottom corners again.
        /// </summary>
        private static void ShrinkLayout(GameObject columnsLayout, Image iconImage, 
            Shaders.RoundedOutlineEffect roundedOutlineEffect)
        {
            columnsLayout.SetActive(false);
            SetIcon(iconImage, true);
            roundedOutlineEffect.squareBottomCorners = false;
        }

        /// <summary>
        /// Expanding shows the shrink icon and squares the title's bottom corners so it joins the
        /// open content.
        /// </summary>
        private static void ExpandLayout(GameObject columnsLayout, Image iconImage, 
            Shaders.RoundedOutlineEffect roundedOutlineEffect)
        {
            columnsLayout.SetActive(true);
            SetIcon(iconImage, false);
            roundedOutlineEffect.squareBottomCorners = true;
        }

        /// <summary>
        /// Both platforms get the same value of 1 here.
        /// </summary>
        private void ResetTriggerTaskDelayTimeMs()
        {
            TriggerTaskDelayTimeSec = PlatformTool.IsDesktop ? 1 : 1;
        }

        /// <summary>
        /// Each task field is null until its first search, hence the null-conditional calls.
        /// </summary>
        private void TryCancelAnagramTasks()
        {
            RetrieveAnagramsTask?.Cancel();
            RetrieveAnagramsPlusOneTask?.Cancel();
            RetrieveAnagramsMinusOneTask?.Cancel();
            RetrieveFrontExtensionsTask?.Cancel();
            RetrieveBackExtensionsTask?.Cancel();
        }

        /// <summary>
        /// Disables all five title buttons while leaving their sections in place.
        /// </summary>
        private void DisableAllLayouts()
        {
            SetLayoutEnabled(anagramsButton, anagramsLinesLayout, 
                anagramsIconImage, anagramsTitleText, false);
            SetLayoutEnabled(anagramsPlusOneButton, anagramsPlusOneLinesLayout, 
                anagramsPlusOneIconImage, anagramsPlusOneTitleText, false);
            SetLayoutEnabled(anagramsMinusOneButton, anagramsMinusOneLinesLayout, 
                anagramsMinusOneIconImage, anagramsMinusOneTitleText, false);
            SetLayoutEnabled(frontExtensionsButton, frontExtensionsLinesLayout, 
                frontExtensionsIconImage, frontExtensionsTitleText, false);
            SetLayoutEnabled(backExtensionsButton, backExtensionsLinesLayout, 
                backExtensionsIconImage, backExtensionsTitleText, false);
        }

        private bool IsDisplayingSomeAnagrams()
        {
            return anagramsLinesLayout.activeInHierarchy
                || anagramsPlusOneLinesLayout.activeInHierarchy
                || anagramsMinusOneLinesLayout.activeInHierarchy
                || frontExtensionsLinesLayout.activeInHierarchy
                || backExtensionsLinesLayout.activeInHierarchy;
        }

        /// <summary>
        /// Sets interactivity and title colour, and redraws the icon from the section's current
        /// state so a disabled open section keeps its shrink icon.
        /// </summary>
        private static void SetLayoutEnabled(Button button, GameObject linesLayout, Image iconImage,
            TMPro.TextMeshProUGUI text, bool enabled)
        {
            button.interactable = enabled;
            SetIcon(iconImage, !linesLayout.activeInHierarchy, enabled);
            text.color = enabled ? Color.black : Colors.DisabledTextColor;
        }

        /// <summary>
        /// Uppercases incoming text, keeps only A–Z and '?' and counts how many
        /// disallowed characters were removed before the caret position.
        /// Returns sanitized text and the count in <paramref name="removedBeforeCaret"/>.
        /// </summary>
        private static string SanitizeAndCount(string src, int oldCaret, out int removedBeforeCaret)
        {
            // ToUpperInvariant turns accented letters into accented capitals, e.g. 'é' into 'É',
            // which then fail the A–Z check and are dropped; a null input yields an empty result.
            var up = (src ?? string.Empty).ToUpperInvariant();

            var removed = 0;

            var sb = new StringBuilder(up.Length);
            // Only removed characters at indices below oldCaret are counted, because removals
            // after the caret do not move it.
            for (var i = 0; i < up.Length; i++)
            {
                var ch = up[i];
                if (IsCharAllowed(ch)) {
                    sb.Append(ch);
                }
                else if (i < oldCaret)
                {
                    // Character was removed before the caret: shift caret left.
                    removed++;
                }
            }

            removedBeforeCaret = removed;
            return sb.ToString();
        }

        /// <summary>
        /// Only the 26 unaccented capitals and the joker '?' pass, so spaces, digits and lower-case
        /// letters are always removed once upper-cased.
        /// </summary>
        private static bool IsCharAllowed(char c)
        {
            // A–Z or '?'
            return (c >= 'A' && c <= 'Z') || c == '?';
        }

        /// <summary>
        /// All pending work is cancelled before closing so no callback updates the layout of a
        /// dismissed modal.
        /// </summary>
        public override void Dismiss()
        {
            RetrieveInfoSchedulingCancellationToken.Cancel();
            RetrieveDefinitionTask?.Cancel();
            TryCancelAnagramTasks();
            base.Dismiss();
        }

        /// <summary>
        /// Builds the decorated definition text for baseWord and returns it with a null error, or a
        /// null text with the error message; a word that does not exist, or a null lookup result,
        /// gives an empty text.
        /// </summary>
        public static async Task<Tuple<string, string>> GetDecoratedDefinition(bool exists, string baseWord)
        {
            var definitionStr = "";
            if (exists)
            {
                // A null result from the lookup is replaced by a pair of nulls, which then falls
                // through to an empty definition.
                var (definitions, error) = await WordsDefinitions.GetSimplifiedDefinitions(baseWord)
                    ?? new Tuple<List<SimplifiedWordDefinition>, string>(null, null);
                if (error != null) return new Tuple<string, string>(null, error);
                if (definitions != null)
                {
                    // Must run before the header checks below, because it may turn a lone numbered
                    // definition into index 0.
                    HandleIndices(definitions);
                    // When true, word types follow each base word in the header lines; when false,
                    // each numbered definition line gets its own types. BITTE and BITTES always
                    // take the header form.
                    var hasToDisplayAnAbbrvPerDefinition = HasSameTypes(definitions) 
                        || baseWord.Equals("BITTE") || baseWord.Equals("BITTES");

                    for (var definitionIndex = 0; definitionIndex < definitions.Count; definitionIndex++)
                    {
                        var wordDefinition = definitions[definitionIndex];
                        var currentDefinitionIndex = wordDefinition.getDefinitionIndex();
                        // Only definitions indexed 0 or 1 produce a bullet header, so a numbered
                        // group shows its base words once, above its first entry.
                        if (currentDefinitionIndex == 0 || currentDefinitionIndex == 1)
                        {
                            // Every header after the first definition starts on a new line.
                            definitionStr += (definitionIndex > 0 ? "\n" : "") + "//•// ";
                            for (var baseWordIndex = 0; baseWordIndex < wordDefinition.getBaseWords().Count;
                                 baseWordIndex++)
                            {
                                // Each base word is wrapped in a pair of '//' markers, and several
                                // base words are joined with " ou ".
                                definitionStr += (baseWordIndex > 0 ? " ou " : "") + "//";
                                definitionStr += GetPrefixesStr(wordDefinition, baseWordIndex, true);
                                definitionStr += wordDefinition.getBaseWords()[baseWordIndex];
                                var invButSendsTo = wordDefinition.getInvButSendsTo();
                                // Adds '|' after the base word when there is no redirect text and
                                // that base word is marked invariable.
                                var hasSendsToAndIsInvariable = invButSendsTo == null
                                                                && wordDefinition.getInvariables()[baseWordIndex];
                                if (hasSendsToAndIsInvariable)
                                    definitionStr += "|";
                                var terminations = wordDefinition.getTerminations();
                                // Terminations are matched to base words by index; a base word
                                // past the end of that list gets none, e.g. ", EUSE" after the
                                // word only when one exists.
                                if (baseWordIndex < terminations.Count)
                                {
                                    var terminationsList = terminations[baseWordIndex];
                                    if (terminationsList.Any())
                                    {
                                        for (var terminationIndex = 0;
                                             terminationIndex < terminationsList.Count;
                                             terminationIndex++)
                                        {
                                            var invOrNotWord = terminationsList[terminationIndex];
                                            definitionStr += ", " + invOrNotWord.getWord() +
                                                             (invOrNotWord.IsInvariable() ? "|" : "");
                                        }
                                    }
                                }

                                // Called again with before false so a prefix placed after the word
                                // is added inside the closing marker.
                                definitionStr += GetPrefixesStr(wordDefinition, baseWordIndex, false);
                                definitionStr += "//";
                                // Index-0 definitions always show their types on the header;
                                // numbered ones do so only in the per-word layout.
                                if (hasToDisplayAnAbbrvPerDefinition || currentDefinitionIndex == 0)
                                    definitionStr += " " + GetWordTypeStr(wordDefinition.getWordTypes());
                                // A redirect is shown after the types as "(inv. mais X)".
                                if (invButSendsTo != null)
                                    definitionStr += " (inv. mais " + invButSendsTo + ")";
                            }

                            var pluralsOrFeminines = wordDefinition.getPluralsOrFeminines();
                            // E.g. plural words A, B and C give " (pl. A, B ou C)"; with two words
                            // the join is " ou " alone.
                            if (!pluralsOrFeminines.isEmpty())
                            {
                                definitionStr += " (" + (pluralsOrFeminines.IsPlural() ? "pl. " : "f. ");
                                var words = pluralsOrFeminines.getWords();
                                for (var listIndex = 0; listIndex < words.Count; listIndex++)
                                {
                                    if (listIndex > 0)
                                    {
                                        if (listIndex != words.Count - 1)
                                            definitionStr += ", ";
                                        else
                                            definitionStr += " ou ";
                                    }

                                    var invOrNotWord = words[listIndex];
                                    definitionStr += invOrNotWord.getWord() +
                                                     (invOrNotWord.IsInvariable() ? "//|//" : "");
                                }

                                definitionStr += ")";
                            }
                        }

                        // The list copy keeps later reads independent of the definition's own
                        // list.
                        var equalTo = wordDefinition.getEqualsToList();
                        var wordInfo = new List<WordInfo>(wordDefinition.getWordInfo());
                        var pureDefinitions = wordDefinition.getPureDefinitions();
                        // Numbered definitions get their types on their own line when the header
                        // does not carry them.
                        var addWordTypes = !hasToDisplayAnAbbrvPerDefinition && currentDefinitionIndex > 0;
                        // A detail line is written only when it has content; an index-0 definition
                        // with nothing to add writes no second line.
                        if (equalTo.Any() || wordInfo.Any() || pureDefinitions.Any() || addWordTypes)
                        {
                            // Detail lines are indented by eight spaces, and numbered ones begin
                            // with a marked number such as "//2.// ".
                            definitionStr += "\n        " +
                                             (currentDefinitionIndex > 0
                                                 ? "//" + currentDefinitionIndex + ".// "
                                                 : "");
                            if (addWordTypes)
                            {
                                var addedWordTypes = wordDefinition.getWordTypes();
                                definitionStr += GetWordTypeStr(addedWordTypes);
                            }

                            if (equalTo.Any())
                            {
                                definitionStr += " (= ";
                                for (var index = 0; index < equalTo.Count; index++)
                                {
                                    var wordEqualTo = equalTo[index];
                                    definitionStr += (index > 0 ? ", " : "") + wordEqualTo;
                                }

                                definitionStr += ")";
                            }

                            // One space separates the leading parts from the info abbreviations or
                            // the definitions that follow.
                            if (wordInfo.Any() || pureDefinitions.Any())
                                definitionStr += " ";

                            for (var index = 0; index < wordInfo.Count; index++)
                            {
                                var wordInfoEnum = wordInfo[index];
                                definitionStr += (index > 0 ? ", " : "") + WordInfoHelper.getAbbrv(wordInfoEnum);
                            }

                            if (pureDefinitions.Any())
                            {
                                // When both are present, info abbreviations come first, then the
                                // pure definitions joined by " - ".
                                if (wordInfo.Any())
                                    definitionStr += " ";
                                for (var index = 0; index < pureDefinitions.Count; index++)
                                {
                                    var pureDefinition = pureDefinitions[index];
                                    definitionStr += (index > 0 ? " - " : "") + pureDefinition.getDefinition();
                                }
                            }
                        }
                    }
                }
            }

            return new Tuple<string, string>(definitionStr, null);
        }

        /// <summary>
        /// Renumbers in place: a single numbered definition is set to index 0 so it is shown
        /// unnumbered; for several, the indices are checked to rise by exactly one.
        /// </summary>
        private static void HandleIndices(List<SimplifiedWordDefinition> definitions)
        {
            var indexedDefinitions = new List<SimplifiedWordDefinition>();
            foreach (var definition in definitions)
            {
                if (definition.getDefinitionIndex() > 0)
                    indexedDefinitions.Add(definition);
            }

            // E.g. indices 0, 0, 3 leave one numbered definition, which becomes 0 and so gets a
            // header with its types.
            if (indexedDefinitions.Count == 1)
            {
                indexedDefinitions[0].setDefinitionIndex(0);
            }
            else if (indexedDefinitions.Count > 1)
            {
                for (var i = 1; i < indexedDefinitions.Count; i++)
                {
                    // A drop or repeat, e.g. 1, 2, 1, ends the check without an assertion.
                    if (indexedDefinitions[i].getDefinitionIndex()
                        <= indexedDefinitions[i - 1].getDefinitionIndex())
                        break;
                    // A gap, e.g. 1, 3, triggers the assertion and stops the check.
                    if (indexedDefinitions[i].getDefinitionIndex()
                        != indexedDefinitions[i - 1].getDefinitionIndex() + 1)
                    {
                        AssertTool.ShouldNotBeCalled();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only if every definition indexed 1 or more has the same multiset of word
        /// types; with no such definition it returns false.
        /// </summary>
        private static bool HasSameTypes(List<SimplifiedWordDefinition> definitions)
        {
            var aggregatedTypes = new List<WordType>();
            var contains_at_least_one_type = false;
            foreach (var definition in definitions)
            {
                if (definition.getDefinitionIndex() >= 1)
                {
                    contains_at_least_one_type = true;
                    // The reference set comes from the first numbered definition with at least one
                    // type, so numbered definitions with no types before it are not compared.
                    if (!aggregatedTypes.Any())
                        aggregatedTypes.AddRange(definition.getWordTypes());
                    else
                    {
                        // Equal counts plus the removal check below together mean the two lists
                        // hold the same types with the same repeats, in any order.
                        if (definition.getWordTypes().Count != aggregatedTypes.Count)
                            return false; 
                        if (!HasSameTypes(definition.getWordTypes(), aggregatedTypes))
                            return false;
                    }
                }
            }

            return contains_at_least_one_type;
        }

        /// <summary>
        /// Removes each entry of types2 from a copy of types1, so duplicates must match one for
        /// one; e.g. [X, Y] against [Y, X] is true, [X, X] against [X, Y] is false.
        /// </summary>
        private static bool HasSameTypes(List<WordType> types1, List<WordType> types2)
        {
            var copy = new List<WordType>(types1);
            foreach (var type in types2)
            {
                if (!copy.Remove(type))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the prefix text for one base word, before or after it, placing prefixes
        /// consistently with the first base word.
        /// </summary>
        private static string GetPrefixesStr(SimplifiedWordDefinition wordDefinition,
            int baseWordIndex, bool before)
        {
            var str = "";
            var prefixes = wordDefinition.getPrefixes();
            // The prefix list is indexed by base word, so when it is non-empty it must have one
            // entry for each base word.
            if (prefixes.Any())
            {
                var prefix = prefixes[baseWordIndex];
                if (prefix != null)
                {
                    bool? withParenthesis = null;
                    // The first base word's prefix is shown only after it, in parentheses, e.g.
                    // "W0 (P0)".
                    if (baseWordIndex == 0)
                    {
                        if (!before)
                            withParenthesis = true;
                    }
                    else
                    {
                        // Later base words follow the first one: if it had no prefix, theirs comes
                        // before as "P1 W1"; if it had one, theirs comes after as "W1 (P1)".
                        if (before)
                        {
                            if (prefixes[0] == null)
                                withParenthesis = false;
                        }
                        else if (prefixes[0] != null)
                            withParenthesis = true;
                    }

                    // A null flag means this call adds nothing, since the prefix belongs on the
                    // other side.
                    if (withParenthesis.HasValue)
                        str += (withParenthesis.Value ? " (" : "")
                               + prefix
                               + (withParenthesis.Value ? ")" : " ");
                }
            }

            return str;
        }

        /// <summary>
        /// Joins the types with ", " and a final " et " inside '&amp;&amp;' markers, e.g. three
        /// types give "&amp;&amp;x, y et z&amp;&amp;"; an empty list gives "&amp;&amp;&amp;&amp;".
        /// </summary>
        private static string GetWordTypeStr(List<WordType> wordTypes)
        {
            var wordTypeStr = "&&";
            for (var index = 0; index < wordTypes.Count; index++)
            {
                if (index > 0)
                {
                    if (index == wordTypes.Count - 1)
                        wordTypeStr += " et ";
                    else
                        wordTypeStr += ", ";
                }

                wordTypeStr += wordTypes[index].ToDefString();
            }

            wordTypeStr += "&&";

            return wordTypeStr;
        }

        /// <summary>
        /// Each Started method runs when its search begins: it replaces the section content with
        /// "Recherche..." and swaps the plain icon for the spinner.
        /// </summary>
        private void RetrieveAnagramsStarted()
        {
            ClearLayout(anagramsLinesLayout);
            AddSoloTextView(anagramsLinesLayout, "Recherche...");
            anagramsIconImage.gameObject.SetActive(false);
            anagramsProgressIconImage.gameObject.SetActive(true);
        }

        private void RetrieveAnagramsPlusOneStarted()
        {
            ClearLayout(anagramsPlusOneLinesLayout);
            AddSoloTextView(anagramsPlusOneLinesLayout, "Recherche...");
            anagramsPlusOneIconImage.gameObject.SetActive(false);
            anagramsPlusOneProgressIconImage.gameObject.SetActive(true);
        }

        private void RetrieveAnagramsMinusOneStarted()
        {
            ClearLayout(anagramsMinusOneLinesLayout);
            AddSoloTextView(anagramsMinusOneLinesLayout, "Recherche...");
            anagramsMinusOneIconImage.gameObject.SetActive(false);
            anagramsMinusOneProgressIconImage.gameObject.SetActive(true);
        }

        private void RetrieveFrontExtensionsStarted()
        {
            ClearLayout(frontExtensionsLinesLayout);
            AddSoloTextView(frontExtensionsLinesLayout, "Recherche...");
            frontExtensionsIconImage.gameObject.SetActive(false);
            frontExtensionsProgressIconImage.gameObject.SetActive(true);
        }

        private void RetrieveBackExtensionsStarted()
        {
            ClearLayout(backExtensionsLinesLayout);
            AddSoloTextView(backExtensionsLinesLayout, "Recherche...");
            backExtensionsIconImage.gameObject.SetActive(false);
            backExtensionsProgressIconImage.gameObject.SetActive(true);
        }

        /// <summary>
        /// Adds rows of word buttons for one group, with columnsNumber buttons per row, at most
        /// MaxWordsNumberInSection words and then one "[...]" button.
        /// </summary>
        private void CreateLines(IReadOnlyList<Pair<string, List<int>>> anagrams,
            IdentifierContainer identifierContainer, GameObject linesLayout,
            int columnsNumber, bool hasIdentifier)
        {
            // Callers pass only non-empty groups; an empty one would trip this assertion.
            AssertTool.AssertIsTrue(anagrams.Count > 0);

            GameObject lineLayout = null;
            var wordsNumberInLine = 0;
            var interruptAddingAnagrams = false;
            for (var anagramIndex = 0; anagramIndex < anagrams.Count; anagramIndex++)
            {
                // A new row starts every columnsNumber words, but not once the cap has been hit,
                // so no empty rows follow the "[...]" button.
                if (anagramIndex % columnsNumber == 0 && !interruptAddingAnagrams)
                {
                    // With an identifier, the first row shows it and later rows get a blank one so
                    // their buttons stay aligned; with none, rows have no identifier column.
                    var currentIdentifierContainer = identifierContainer.IsUndefined
                        ? null
                        : anagramIndex == 0 
                            ? identifierContainer 
                            : new IdentifierContainer();
                    // The counter restarts only on a group's first row with a real identifier; it
                    // counts words across all rows of the group.
                    if (currentIdentifierContainer != null && !currentIdentifierContainer.IsUndefined)
                        wordsNumberInLine = 0;
                    lineLayout = CreateAndAddLine(linesLayout);
                    ApplyIdentifier(lineLayout, currentIdentifierContainer);
                }

                wordsNumberInLine++;
                // E.g. with 600 units of width and 5 columns each button gets 120 minus the
                // padding total.
                var buttonWidth = (int) (GetAnagramsAvailableWidth(hasIdentifier) / columnsNumber 
                                         - AnagramButtonPadding.Horizontal);
                // E.g. 35 words in 4 columns: words 1–30 fill rows 1 to 8, the 31st position adds
                // "[...]" to row 8, and the rest are skipped.
                if (wordsNumberInLine <= MaxWordsNumberInSection)
                    CreateAnagramButton(lineLayout, buttonWidth, identifierContainer,
                        anagrams[anagramIndex]);
                else if (!interruptAddingAnagrams)
                {
                    var hiddenAnagramsButton = new Pair<string, List<int>>("[...]", new List<int>());
                    CreateAnagramButton(lineLayout, buttonWidth, identifierContainer, hiddenAnagramsButton, true);
                    interruptAddingAnagrams = true;
                }
            }
        }

        /// <summary>
        /// Describes the label of a row group: a letter for plus-one or minus-one, a signed length
        /// for extensions, or nothing.
        /// </summary>
        private class IdentifierContainer
        {
            /// <summary>
            /// A space letter and zero length mean "not set"; AddedLetter is left null for
            /// extensions and empty labels.
            /// </summary>
            private IdentifierContainer(char letter, int extensionLettersNumber, bool? addedLetter = null)
            {
                Letter = letter;
                ExtensionLettersNumber = extensionLettersNumber;
                AddedLetter = addedLetter;
            }

            /// <summary>
            /// Used for plain anagrams and for later rows of a group, where only blank space is
            /// shown.
            /// </summary>
            internal IdentifierContainer()
                : this(' ', 0)
            {
            }

            internal IdentifierContainer(char letter, bool addedLetter)
                : this(letter, 0, addedLetter)
            {
            }

            internal IdentifierContainer(int extensionLettersNumber)
                : this(' ', extensionLettersNumber)
            {
            }

            internal char Letter { get; }
            internal int ExtensionLettersNumber { get; }
            private bool? AddedLetter { get; }

            /// <summary>
            /// A space letter means no letter, so ' ' cannot itself be a label letter.
            /// </summary>
            internal bool IsLetterDefined => Letter != ' ';

            internal bool IsExtensionDefined => ExtensionLettersNumber != 0;

            internal bool IsUndefined => !IsLetterDefined && !IsExtensionDefined;

            /// <summary>
            /// Extension length wins over letter; e.g. -3 and 3 both give "+3", while letter E
            /// gives "+E", or "-E" when marked as not added.
            /// </summary>
            internal string Text
            {
                get
                {
                    if (IsExtensionDefined)
                        return "+" + Math.Abs(ExtensionLettersNumber);
                    return IsLetterDefined 
                        ? ((AddedLetter == false ? "-" : "+") + Letter) 
                        : "";
                }
            }
        }

        private GameObject CreateAndAddLine(GameObject baseLayout)
        {
            return InstantiateTool.InstantiatePrefab(anagramsLineLayoutPrefab, baseLayout.transform);
        }

        /// <summary>
        /// A null container adds no identifier column, while a blank one adds an empty cell of the
        /// same width.
        /// </summary>
        private void ApplyIdentifier(GameObject lineLayout, IdentifierContainer identifierContainer)
        {
            if (identifierContainer != null)
            {
                var identifier = InstantiateTool.InstantiatePrefab<AnagramIdentifier>(anagramsIdentifierPrefab, lineLayout);
                identifier.Init(IdentifierColumnWidth, AnagramButtonsFontSize, 
                    identifierContainer.Text, Colors.BrownColor);
            }
        }

        /// <summary>
        /// Builds one button; the "[...]" placeholder is plain text with no click action, other
        /// words are coloured by their group's letter, extension length or jokers.
        /// </summary>
        private void CreateAnagramButton(GameObject lineLayout, int buttonWidth,
            IdentifierContainer identifierContainer, Pair<string, List<int>> text, 
            bool isPlaceHolderButton = false)
        {
            Utils.FormattedString anagram;
            if (isPlaceHolderButton)
            {
                anagram = TextTool.MakeFormatted(text.first);
            }
            else
            {
                // Letter groups colour against their letter, extension groups against their length
                // and sign, and plain anagrams only by the positions each word carries.
                anagram = identifierContainer.IsLetterDefined
                    ? TextTool.GetAdditionalAndJokerLetterColored(TextTool.DefaultPlainTextFontType, text,
                        identifierContainer.Letter, AnagramButtonsFontSize)
                    : identifierContainer.IsExtensionDefined
                        ? TextTool.GetExtensionColored(TextTool.DefaultPlainTextFontType, text,
                            identifierContainer.ExtensionLettersNumber, AnagramButtonsFontSize)
                        : TextTool.GetAdditionalAndJokerLetterColored(TextTool.DefaultPlainTextFontType,
                            text, null,
                            AnagramButtonsFontSize);
            }
            var anagramButton1 = InstantiateTool.InstantiatePrefab<AnagramButton>(anagramButtonPrefab, lineLayout);
            anagramButton1.Set(buttonWidth, AnagramButtonPadding, 
                AnagramButtonsFontSize, anagram, isPlaceHolderButton ? (Action) null 
                    : () =>
                    {
                        // A clicked word is looked up at once, with no typing delay, and passes
                        // through the same sanitize-and-update path as typed text.
                        TriggerTaskDelayTimeSec = 0;
                        WordInputFieldValuedChanged(anagram.ToRawString());
                    });
        }

        /// <summary>
        /// A null result leaves the section, and its spinner, untouched; a list, even an empty one,
        /// ends the search and fills the section.
        /// </summary>
        private void UpdateAnagramsLayout(List<Pair<string, List<int>>> anagrams)
        {
            if (anagrams != null)
            {
                // Clearing here removes the "Recherche..." line before the word rows are added.
                RetrieveAnagramsEnded();
                if (anagrams.Count > 0)
                {
                    CreateLines(anagrams, 
                        new IdentifierContainer(),
                        anagramsLinesLayout, 
                        GetColumnsNumber(anagrams, false), false);
                }
                else AddSoloTextView(anagramsLinesLayout, "Aucune anagramme");

                RefreshScrollClamp();
            }
        }

        /// <summary>
        /// Groups are built in A to Z order, one labelled group per letter that has words; keys
        /// outside A to Z are not shown.
        /// </summary>
        private void UpdateAnagramsPlusOneLayout(Dictionary<char, List<Pair<string, List<int>>>> anagramsPlusOneMap)
        {
            if (anagramsPlusOneMap != null)
            {
                RetrieveAnagramsPlusOneEnded();
                // One column count for all letters keeps the buttons aligned across groups.
                var columnsNumber = GetColumnsNumber(GetWords(anagramsPlusOneMap), true);

                var hasAtLeastOne = false;
                for (var letter = 'A'; letter <= 'Z'; letter++)
                {
                    if (anagramsPlusOneMap.ContainsKey(letter))
                    {
                        hasAtLeastOne = true;
                        CreateLines(anagramsPlusOneMap[letter], 
                            new IdentifierContainer(letter, true),
                            anagramsPlusOneLinesLayout, columnsNumber, true);
                    }
                }

                if (!hasAtLeastOne)
                    AddSoloTextView(anagramsPlusOneLinesLayout, "Aucune anagramme +1");

                RefreshScrollClamp();
            }
        }

        /// <summary>
        /// Same flow as the plus-one section, with letters labelled as removed.
        /// </summary>
        private void UpdateAnagramsMinusOneLayout(Dictionary<char, List<Pair<string, List<int>>>> anagramsMinusOneMap)
        {
            if (anagramsMinusOneMap != null)
            {
                RetrieveAnagramsMinusOneEnded();
                var columnsNumber = GetColumnsNumber(GetWords(anagramsMinusOneMap), true);

                var hasAtLeastOne = false;
                for (var letter = 'A'; letter <= 'Z'; letter++)
                {
                    if (anagramsMinusOneMap.ContainsKey(letter))
                    {
                        hasAtLeastOne = true;
                        CreateLines(anagramsMinusOneMap[letter],
                            new IdentifierContainer(letter, false),
                            anagramsMinusOneLinesLayout, columnsNumber, true);
                    }
                }

                if (!hasAtLeastOne)
                    AddSoloTextView(anagramsMinusOneLinesLayout, "Aucune anagramme -1");

                RefreshScrollClamp();
            }
        }

        /// <summary>
        /// Builds one group per extension length for the front or back section, or "Aucun préfixe"
        /// / "Aucun suffixe" when the result is empty.
        /// </summary>
        private void UpdateExtensionsLayout(bool isFrontExtensions,
            Dictionary<int, List<string>> extensionsArray)
        {
            if (extensionsArray != null)
            {
                if (isFrontExtensions)
                    RetrieveFrontExtensionsEnded();
                else
                    RetrieveBackExtensionsEnded();

                var hasAtLeastOne = false;
                // All words of all lengths are measured together, so every group uses the same
                // column count.
                var words = GetWords(extensionsArray);
                // Groups follow the dictionary's key order.
                foreach (var extensionLength in extensionsArray.Keys)
                {
                    var words1 = new List<Pair<string, List<int>>> { };
                    foreach (var extension in extensionsArray[extensionLength])
                        words1.Add(new Pair<string, List<int>>(extension, new List<int>()));

                    hasAtLeastOne = true;

                    var baseLayout = isFrontExtensions
                        ? frontExtensionsLinesLayout
                        : backExtensionsLinesLayout;
                    // Front lengths are stored negative, e.g. 2 becomes -2, so the colouring call
                    // can tell front from back; the label still shows "+2".
                    var identifier = (isFrontExtensions ? -1 : +1) * extensionLength;
                    CreateLines(words1, new IdentifierContainer(identifier),
                        baseLayout, GetColumnsNumber(words, true), true);
                }

                if (!hasAtLeastOne)
                    AddSoloTextView(isFrontExtensions ? frontExtensionsLinesLayout : backExtensionsLinesLayout,
                        "Aucun " + (isFrontExtensions ? "préfixe" : "suffixe"));

                RefreshScrollClamp();
            }
        }

        /// <summary>
        /// Returns 0 when the definition is hidden, otherwise 20 plus the text height measured at
        /// the modal width less 30.
        /// </summary>
        private float ComputeDefinitionHeight()
        {
            var parentSize = UiUtils.ModalManager.GetSizeByWidth(ModalWidth) 
                             - 30f;
            if (!definitionText.gameObject.activeInHierarchy)
                return 0f;
            else return 20f +
                        TextTool.GetTextHeight(definitionText, parentSize); 
        }

        /// <summary>
        /// Fixed part above the scroll area: the base height plus 20 and 60, plus the current
        /// definition height.
        /// </summary>
        protected override float GetOutsideScrollClampHeight()
        {
            return base.GetOutsideScrollClampHeight()
                   + 20f
                   + 60f
                   + ComputeDefinitionHeight();
        }

        /// <summary>
        /// Sum of the five sections, plus 20 and a bottom margin of 4.
        /// </summary>
        protected override float GetScrollableContentHeight()
        {
            const float bottomMarginHeight = 4;
            return ComputeLayoutHeight(anagramsLinesLayout)
                   + ComputeLayoutHeight(anagramsPlusOneLinesLayout)
                   + ComputeLayoutHeight(anagramsMinusOneLinesLayout)
                   + ComputeLayoutHeight(frontExtensionsLinesLayout)
                   + ComputeLayoutHeight(backExtensionsLinesLayout)
                   + 20f
                   + bottomMarginHeight;
        }

        /// <summary>
        /// Each section counts 60 for its title; an expanded one adds its rows, spacing and
        /// padding; e.g. 3 rows, spacing 4 and vertical padding 10 give 60 - 5 + 90 + 8 + 10 = 163.
        /// </summary>
        private static float ComputeLayoutHeight(GameObject linesLayout)
        {
            var childCount = linesLayout.transform.childCount;
            return 60f
                   + (linesLayout.activeInHierarchy
                      ? -5 + childCount * MaxWordsNumberInSection
                           + (childCount - 1) * linesLayout.GetComponent<VerticalLayoutGroup>().spacing
                           + linesLayout.GetComponent<VerticalLayoutGroup>().padding.vertical
                      : 0);
        }

        /// <summary>
        /// Flattens a letter map in A to Z order so columns are measured over every word shown.
        /// </summary>
        private static IEnumerable<Pair<string, List<int>>> GetWords(
            Dictionary<char, List<Pair<string, List<int>>>> anagramsWithLetterMap)
        {
            var words = new List<Pair<string, List<int>>>();
            for (var letter = 'A'; letter <= 'Z'; letter++)
            {
                if (anagramsWithLetterMap.TryGetValue(letter, out var value))
                    words.AddRange(value);
            }

            return words;
        }

        /// <summary>
        /// Flattens extensions of all lengths into word entries with empty position lists, for
        /// width measuring.
        /// </summary>
        private static List<Pair<string, List<int>>> GetWords(Dictionary<int, List<string>> extensionsArray)
        {
            var words = new List<Pair<string, List<int>>> { };
            foreach (var length in extensionsArray.Keys)
            {
                foreach (var extension in extensionsArray[length])
                    words.Add(new Pair<string, List<int>>(extension, new List<int>()));
            }

            return words;
        }

        private static int AnagramButtonsFontSize => 26;

        /// <summary>
        /// Returns the largest column count in which the widest word still fits, or int.MaxValue
        /// for an empty list.
        /// </summary>
        private int GetColumnsNumber(IEnumerable<Pair<string, List<int>>> words, bool hasIdentifier)
        {
            var availableWidth = GetAnagramsAvailableWidth(hasIdentifier);
            var anagramButtonHorizontalPaddingTotal = AnagramButtonPadding.Horizontal;
            var columnsNumber = int.MaxValue;
            foreach (var word in words)
            {
                var addedInLastOds = WordsList.IsNewInLastOds(word.first);
                // Words new in the last list are measured with that font variant, and widths get
                // 5% extra room.
                var width = TextTool.GetTextWidth(word.first, 
                    TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, addedInLastOds),
                    AnagramButtonsFontSize) * 1.05f;
                // E.g. 600 units available, a widest word of 100 (105 with margin) and a padding
                // total of 10 give 600 / 115 = 5 columns.
                columnsNumber = Math.Min(columnsNumber, (int)(availableWidth / 
                                (width + anagramButtonHorizontalPaddingTotal)));
            }
            return columnsNumber;
        }

        /// <summary>
        /// The anagrams area width less 20, and less the identifier column when rows carry one.
        /// </summary>
        private double GetAnagramsAvailableWidth(bool hasIdentifier)
        {
            return anagramsLayouts.GetComponent<RectTransform>().rect.width - 20f
                   - (hasIdentifier ? IdentifierColumnWidth : 0);
        }

        /// <summary>
        /// Each Ended method runs before its rows are built: it empties the section and puts the
        /// plain icon back in place of the spinner.
        /// </summary>
        private void RetrieveAnagramsEnded()
        {
            ClearLayout(anagramsLinesLayout);
            anagramsIconImage.gameObject.SetActive(true);
            anagramsProgressIconImage.gameObject.SetActive(false);
        }

        private void RetrieveAnagramsPlusOneEnded()
        {
            ClearLayout(anagramsPlusOneLinesLayout);
            anagramsPlusOneIconImage.gameObject.SetActive(true);
            anagramsPlusOneProgressIconImage.gameObject.SetActive(false);
        }

        private void RetrieveAnagramsMinusOneEnded()
        {
            ClearLayout(anagramsMinusOneLinesLayout);
            anagramsMinusOneIconImage.gameObject.SetActive(true);
            anagramsMinusOneProgressIconImage.gameObject.SetActive(false);
        }

        private void RetrieveFrontExtensionsEnded()
        {
            ClearLayout(frontExtensionsLinesLayout);
            frontExtensionsIconImage.gameObject.SetActive(true);
            frontExtensionsProgressIconImage.gameObject.SetActive(false);
        }
        
        private void RetrieveBackExtensionsEnded()
        {
            ClearLayout(backExtensionsLinesLayout);
            backExtensionsIconImage.gameObject.SetActive(true);
            backExtensionsProgressIconImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// With null flags, shows the no-word state; otherwise hides the insert button, appends any
        /// invalid or removed status to the definition and shows the matching validity icon.
        /// </summary>
        private void UpdateValidityAndInsertTirageButton(
            bool? existsInPreviousOds = null, bool? existsInLastOds = null)
        {
            if (existsInPreviousOds == null || existsInLastOds == null)
            {
                // With no tirage the validity image stays active but invisible, keeping its place;
                // with a tirage the insert button takes its place instead.
                wordValidityImage.gameObject.SetActive(BaseTirage == null);
                wordValidityImage.GetComponent<CanvasGroup>().alpha = BaseTirage == null ? 0 : 1;
                insertTirageButton.gameObject.SetActive(BaseTirage != null);
                insertTirageButtonImage.sprite = BaseTirage == null ? null
                    : Resources.Load<Sprite>(UiTool.GetIconFilepath("insert_tirage_button_background"));
                return;
            }
            else
            {
                var existsInOds8 = existsInPreviousOds.Value;
                var existsInLastOds1 = existsInLastOds.Value;
                // E.g. absent from 8 and present in 9 is new; present in 8 and absent from 9 is
                // removed.
                var newInLastOds = !existsInOds8 && existsInLastOds1;
                var suppressedFromLastOds = existsInOds8 && !existsInLastOds1;
                insertTirageButton.gameObject.SetActive(false);
                var validityStatusText = GetValidityStatusText(existsInLastOds1, suppressedFromLastOds);
                var validityStatusTextColor = suppressedFromLastOds 
                    ? Colors.WordSuppressedFromOdsTextColor : Colors.WordIsNotValidTextColor;
                // Valid words add no status; otherwise the status follows the existing definition,
                // separated by " - " when that is not blank.
                if (!string.IsNullOrWhiteSpace(validityStatusText))
                {
                    var separator = (string.IsNullOrWhiteSpace(definitionText.text) ? "" : " - ");
                    definitionText.text += separator + TextTool.WithColor(validityStatusText, validityStatusTextColor);
                }
                wordValidityImage.gameObject.SetActive(true);
                wordValidityImage.GetComponent<CanvasGroup>().alpha = 1;
                wordValidityImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(
                    GetValidityIconName(existsInLastOds1, newInLastOds, suppressedFromLastOds)));
            }
        }

        /// <summary>
        /// Removal takes priority over invalidity; a valid word gets an empty string.
        /// </summary>
        private static string GetValidityStatusText(bool existsInLastOds, bool suppressedFromLastOds)
        {
            if (suppressedFromLastOds)
                return "Supprimé depuis le dernier ODS";
            if (!existsInLastOds)
                return "Mot invalide";
            return "";
        }

        private static string GetValidityIconName(bool existsInLastOds,
            bool newInLastOds, bool suppressedFromLastOds)
        {
            const string newInLastOdsIconName = "valid_word_last_ods_icon";
            const string suppressedFromOdsIconName = "suppressed_from_ods_word_icon";
            const string existsInLastOdsIconName = "valid_word_icon";
            const string doesNotExistInLastOdsIconName = "invalid_word_icon";
            // Priority is new, then removed, then valid, then invalid; mobile icons use the same
            // names with a "mobile_" prefix.
            var iconName = newInLastOds ? newInLastOdsIconName 
                : suppressedFromLastOds ? suppressedFromOdsIconName 
                : existsInLastOds ? existsInLastOdsIconName : doesNotExistInLastOdsIconName;
            return PlatformTool.IsMobile ? "mobile_" + iconName : iconName;
        }

        /// <summary>
        /// Does nothing on an empty field; otherwise clears it, resets the display explicitly and
        /// focuses the field again.
        /// </summary>
        public void EraseWordButtonClicked()
        {
            if (inputField.Text?.Length > 0)
            {
                inputField.Text = "";
                UpdateInfo("");
                inputField.Select();
            }
        }

        /// <summary>
        /// Writes the tirage into the field and runs the same lookup as typed text.
        /// </summary>
        public void InsertTirageButtonClicked()
        {
            inputField.Text = BaseTirage;
            UpdateInfo(BaseTirage);
            TryShowLongClickToInsertTirageDialog();
        }

        /// <summary>
        /// Shows a one-time hint about the shortcut from the game screen, naming a long press on
        /// mobile and a right click elsewhere, unless it may no longer be shown.
        /// </summary>
        private static void TryShowLongClickToInsertTirageDialog()
        {
            const ExplanationDialogType reason = ExplanationDialogType.INSERT_TIRAGE_IN_CHECK_WORD_DIALOG;
            if (CommonUiManager.CanExplanationDialogBeShowed(reason))
            {
                var gestureVerb = PlatformTool.IsMobile ? "appui long" : "clic droit";
                var msg = "Pour analyser directement le tirage, " +
                          "vous pouvez aussi //faire un " + gestureVerb + 
                          " sur le bouton de vérification de mot// " +
                          "depuis l'écran de jeu.";
                ModalsManagerLocator.Get().DisplayDontShowAgainAskModal(
                    msg, reason);
            }
        }
    }
}
