/*
 * Builds the text of the letters still to come and opens the word-check modal. GetStillLetters
 * computes the remaining pull from the board and from the letters removed from the current
 * client's point of view at ReplayRoundNumber. DisplayableReliquate turns that pull into three
 * count lines or three detailed lines, depending on IsHandReliquateExpanded. The check-word
 * buttons pick a draw (tirage) from the replay round, the running round or the ended game, along
 * with an optional word. They pass both to the static DisplayWordInfo, which only chooses the
 * modal's side from the platform.
 */
using System.Linq;
using Board;
using ClientServer;
using UnityEngine;
using Utils;

namespace Managers
{
    namespace UiManager
    {
        public partial class GameUiManager : CommonUiManager
        {
            private string DisplayableReliquate
            {
                get
                {
                    // Sorting puts equal letters next to each other, which the expanded grouping
                    // below relies on to join repeats without a separator.
                    System.Collections.Generic.List<char> listDisplayableReliquate = GetStillLetters();
                    listDisplayableReliquate.Sort();
                    string result = "";
                    int displayableVowelsNum = LettersHelper.GetVowelsNumber(listDisplayableReliquate, false, true);
                    int displayableConsonantsNum = LettersHelper.GetConsonantsNumber(listDisplayableReliquate, false);
                    int displayableJokersNum = LettersHelper.GetJokersNumber(listDisplayableReliquate);
                    // The collapsed view shows only the three counts, one per line, e.g. "Voyelles
                    // (5)"; the expanded view lists the letters themselves.
                    if (!IsHandReliquateExpanded)
                    {
                        result += $"Voyelles ({displayableVowelsNum})\n";
                        result += $"Consonnes ({displayableConsonantsNum})\n";
                        result += $"Jokers ({displayableJokersNum})";
                    }
                    else
                    {
                        string displayableVowels = "";
                        string displayableConsonants = "";
                        string displayableJokers = "";
                        char? letterAlreadyAdded = ' ';
                        // Voyelles
                        foreach (char consonant in listDisplayableReliquate.Where((char letter) => LettersHelper.IsVowel(letter, true)))
                        {
                            if (letterAlreadyAdded != ' ')
                            {
                                // On ajoute un séparateur seulement si on a déjà une voyelle dans la chaîne
                                displayableVowels += letterAlreadyAdded != consonant ? "   " : default;
                            }
                            displayableVowels += consonant;
                            letterAlreadyAdded = consonant;
                        }
                        // Consonnes
                        letterAlreadyAdded = ' ';
                        // Expensive letters are left out of the consonant line and listed instead
                        // at the end of the joker line.
                        foreach (char consonant in listDisplayableReliquate.Where((char letter) => LettersHelper.IsConsonant(letter) && !LettersHelper.IsExpensiveLetter(letter)))
                        {
                            if (letterAlreadyAdded != ' ')
                            {
                                // On ajoute un séparateur seulement si on a déjà une consonne dans la chaîne
                                displayableConsonants += letterAlreadyAdded != consonant ? "   " : default;
                            }
                            displayableConsonants += consonant;
                            letterAlreadyAdded = consonant;
                        }
                        // Jokers + 70 espaces + lettres traîtres
                        for (int i = 0; i < displayableJokersNum; i++)
                        {
                            // Jokers are written as question marks separated by single spaces,
                            // e.g. three jokers give "? ? ?".
                            displayableJokers += (i > 0 ? " " : "") + "?";
                        }
                        // A fixed run of 70 spaces follows the jokers and precedes the expensive
                        // letters, whatever the joker count.
                        for (int i = 0; i < 70; i++)
                        {
                            displayableJokers += " ";
                        }
                        // Each expensive letter is added with two leading spaces, repeats
                        // included, in sorted order.
                        foreach (char expensiveLetter in listDisplayableReliquate.Where((char letter) => LettersHelper.IsExpensiveLetter(letter)))
                        {
                            displayableJokers += "  " + expensiveLetter;
                        }

                        result += $"V ({displayableVowelsNum}) : {displayableVowels}\n";
                        result += $"C ({displayableConsonantsNum}) : {displayableConsonants}\n";
                        result += $"J ({displayableJokersNum}) : {displayableJokers}";
                    }
                    return result;
                }
            }

            /// <returns>Les lettres à venir sur la ligne des joueurs, sauf en mode Replay où la position suit les rounds avec clic sur les flèches.</returns>
            public System.Collections.Generic.List<char> GetStillLetters()
            {
                // With no current client there is nothing to compute from, so an empty list is
                // returned and every count shows zero.
                if (CurrentClient == null)
                {
                    return new System.Collections.Generic.List<char>();
                }
                // The letters to remove depend on ReplayRoundNumber, so during replay the pull
                // matches the replayed round rather than the live game.
                System.Collections.Generic.IEnumerable<char> lettersToRemove = CurrentClient.GetLettersPullLettersToRemoveFromPov(this.ReplayRoundNumber);
                return BaseLettersPull.GetLettersPull(this.Board, lettersToRemove);
            }

            public void CheckWordButtonClicked()
            {
                // Checks the draw against the word being placed in the running round, or against
                // null when no round runs.
                ClickOnCheckWordButton(this.TirageToCheck, this.BaseWordToCheck);
            }

            public void CheckWordRightButtonClicked()
            {
                // Passes the draw as the word too, so the modal opens on the draw itself; the
                // preference flag then records that this explanation dialog's action has been
                // used.
                ClickOnCheckWordButton(this.TirageToCheck, this.TirageToCheck);
                // On enregistre le fait que l'utilisateur a déjà pu jouer le tirage
                Tools.PlayerPrefsTool.SetBool(ExplanationDialogHelper.GetKey(ExplanationDialogType.INSERT_TIRAGE_IN_CHECK_WORD_DIALOG), true);
            }

            private string TirageToCheck
            {
                get
                {
                    if (this.IsInReplay)
                    {
                        return GetReplayTirageToCheck();
                    }
                    // A running round uses the base hand and an ended game uses the displayed
                    // hand; in any other state hand is null and the property returns null.
                    Board.HandLetters hand = TrainingManager.IsRoundRunning ? TrainingManager.BaseHandLetters : TrainingManager.State == global::Board.State.GAME_ENDED ? this.HandLetters : null;
                    return hand?.HandLettersStringQuestionMark;
                }
            }

            private string GetReplayTirageToCheck()
            {
                // Indexes RoundsResults by ReplayRoundNumber and writes each space in the hand as
                // "?", matching the question-mark form used outside replay.
                return CurrentClient.RoundsResults[ReplayRoundNumber].HandLetters.ToString().Replace(" ", "?");
            }

            private string BaseWordToCheck
            {
                get
                {
                    // Only a running round with a word in progress has a base word; otherwise null
                    // reaches the modal.
                    if (!TrainingManager.IsRoundRunning || TrainingManager.CurrentWord == null)
                    {
                        return null;
                    }
                    return TrainingManager.CurrentWord.Word;
                }
            }

            /// <summary>
            /// Ouvre le Dialog en précisant le mot à vérifier
            /// </summary>
            /// <param name="word">Le mot à vérifier</param>
            private void ClickOnCheckWordButton(string tirage, string word)
            {
                DisplayWordInfo(tirage, word);
            }
            
            /// <summary>
            /// Ouvre le Dialog en précisant le mot à vérifier
            /// </summary>
            /// <param name="word">Le mot à vérifier</param>
            public void DisplayWordInfo(string word)
            {
                // Pairs the given word with whatever TirageToCheck yields at call time, which may
                // be null.
                DisplayWordInfo(this.TirageToCheck, word);
            }
            
            /// <summary>
            /// Ouvre le Dialog en précisant le mot à vérifier
            /// </summary>
            /// <param name="word">Le mot à vérifier</param>
            private static void DisplayWordInfo(string tirage, string word)
            {
                // Tablets open the modal on the left, phones at the top, and every other platform
                // on the right.
                UiUtils.LeftOrRight side = Tools.PlatformTool.IsTablet ? UiUtils.LeftOrRight.Left : (Tools.PlatformTool.IsPhone ? UiUtils.LeftOrRight.Top : UiUtils.LeftOrRight.Right);
                ModalsManager.DisplayCheckWordModal(tirage, word, side);
            }
        }
    }
}
