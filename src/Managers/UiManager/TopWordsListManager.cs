using System.Collections.Generic;
using Board;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Managers.UiManager
{
    /// <summary>
    /// The best words for the followed player's rack, shown while spectating or in replay. The game
    /// screen starts the search (StartSearch), runs it and hands the result over (EndSearch); a
    /// clicked word is laid on the board by GameUiManager, which then gives back the selected index.
    /// </summary>
    public class TopWordsListManager : MonoBehaviour
    {
        private const int MaxDisplayedWordsNumber = 50;

        public GameObject topWordItemPrefab;
        public GameObject topWordItemsLayout;
        public TMP_Text infoText;
        public GameObject scrollView;

        private List<GameObject> Items { get; } = new List<GameObject>();
        private List<NewWord> DisplayedWords { get; } = new List<NewWord>();
        private int SelectedItemIndex { get; set; } = -1;
        private bool IsSearching { get; set; }

        /// <summary>
        /// True when the list holds no result for the current position and no search is running.
        /// </summary>
        public bool CanStartSearch => !IsSearching && DisplayedWords.Count == 0;

        public void InitUi()
        {
            infoText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            ResetList(false);
        }

        public void StartSearch()
        {
            ClearItems();
            IsSearching = true;
            ShowInfo("Recherche des meilleurs mots…");
        }

        /// <summary>
        /// Shows the words in the order found (best first), up to MaxDisplayedWordsNumber.
        /// </summary>
        public void EndSearch(SolutionsList result)
        {
            ClearItems();
            IsSearching = false;
            int wordsNumber = result == null ? 0 : System.Math.Min(result.Count, MaxDisplayedWordsNumber);
            if (wordsNumber == 0)
            {
                ShowInfo("Aucun mot possible.");
                return;
            }

            ShowInfo(null);
            for (int i = 0; i < wordsNumber; i++)
            {
                AddItem(result.Get(i), i);
            }
        }

        /// <summary>
        /// Empties the list; a failed search leaves an error text in it.
        /// </summary>
        public void ResetList(bool isError)
        {
            ClearItems();
            IsSearching = false;
            ShowInfo(isError ? "La recherche des mots a échoué." : null);
        }

        /// <summary>
        /// -1 clears the highlight.
        /// </summary>
        public void UpdateSelectedItemIndex(int newIndex)
        {
            SelectedItemIndex = newIndex >= 0 && newIndex < Items.Count ? newIndex : -1;
            for (int i = 0; i < Items.Count; i++)
            {
                Image background = Items[i].GetComponent<Image>();
                if (background != null)
                {
                    background.color = i == SelectedItemIndex ? Colors.TopWordsSelectedWordBackgroundColor : Color.white;
                }
            }
        }

        private void AddItem(NewWord word, int index)
        {
            GameObject item = InstantiateTool.InstantiatePrefab(topWordItemPrefab, topWordItemsLayout.transform);
            TMP_Text text = item.GetComponentInChildren<TMP_Text>(true);
            if (text != null)
            {
                text.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
                text.text = word.JokerParenthesisWord + "  " + word.PositionString + "  " + TextTool.HandlePlural(word.Points, "pt");
            }

            // A click on the selected word takes it back off the board; any other lays it.
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (index == SelectedItemIndex)
                {
                    GameUiManagerLocator.Get().TryUnselectSpecTopWord();
                }
                else
                {
                    GameUiManagerLocator.Get().TryManuallySelectSpecTopWord(new NewWord(word), index);
                }
            });

            Items.Add(item);
            DisplayedWords.Add(word);
        }

        private void ClearItems()
        {
            LayoutTool.ClearChildren(topWordItemsLayout);
            Items.Clear();
            DisplayedWords.Clear();
            SelectedItemIndex = -1;
        }

        private void ShowInfo(string text)
        {
            infoText.text = text ?? "";
            infoText.gameObject.SetActive(text != null);
            scrollView.SetActive(text == null);
        }
    }
}
