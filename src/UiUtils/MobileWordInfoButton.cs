/*
 * Builds the one-line text of a mobile info button and writes it into contentText. UpdateWord
 * chooses one of three outputs: a waiting placeholder before any play, a fixed match-sheet label
 * when the sum-up is shown, or the current word followed by a summary of the previous round.
 * FormatRound builds that summary, and the parts are joined with Concat before a single ToString.
 */
using System.Linq;
using Board;
using ClientServer;
using Tools;
using UnityEngine;
using Utils;
using static Tools.TextTool;

namespace UiUtils
{
    public class MobileWordInfoButton : MonoBehaviour
    {
        public TMPro.TMP_Text contentText;
        
        
        private void UpdateBeforeGameStart()
        {
            contentText.text = "En attente du début de la partie...";
        }

        public void UpdateWord(ClassicClient client, NewWord currentWord, ClassicRoundResult previousRound, string myId, bool displaySumUp)
        {
            // The placeholder appears only when there is no current word, no previous round and no
            // game in progress; if any of these is present, the placeholder is skipped.
            if (currentWord == null && previousRound == null && !client.IsGameInProgress)
            {
                UpdateBeforeGameStart();
                return;
            }
            
            FormattedString wordFormattedString;
            if (displaySumUp)
            {
                wordFormattedString = MakeFormatted("Feuille de match");
            }
            else
            {
                // Both parts start empty, so when only one of currentWord or previousRound is set,
                // the output holds just that part.
                FormattedString formattedRound = new();
                FormattedString formattedWord = new();
                
                if (currentWord != null)
                {
                    FormattedString formattedWordText = GetJokerColoredWord(DefaultFancyFontType, currentWord, false);
                    FormattedString formattedPoints = MakeFormatted(HandlePlural(currentWord.Points, "pt"));
                    FormattedString comma = MakeFormatted(", ");
                    formattedWord = Concat(formattedWordText, comma, formattedPoints);
                }
                
                if (previousRound != null)
                {
                    formattedRound = FormatRound(previousRound, myId);
                }
                
                wordFormattedString = Concat(formattedWord, formattedRound);
            }

            contentText.text = wordFormattedString.ToString();
        }

        private static FormattedString FormatRound(ClassicRoundResult round, string myId)
        {
            FormattedString roundFormattedString = MakeFormatted(" > ");
            if (round.HasWordBeenValidated)
            {
                NewWord newWord = round.BuildNewWord;
                var formattedWord = GetJokerColoredWord(DefaultFancyFontType, newWord, false, 26d, false);
                FormattedString formattedPoints = MakeFormatted(HandlePlural(newWord.Points, "pt"));
                roundFormattedString = Concat(formattedWord, MakeFormatted(", "), formattedPoints);
            }
            else if (round.HasLettersBeenSwitched)
            {
                if (round.PlayerId.Equals(myId))
                {
                    // The player's own exchange lists the letters with spaces shown as '?':
                    // letters A, space, E give 'A?E' échangé. Other players see only a count, here
                    // 3 let. éch.
                    roundFormattedString = MakeFormatted($"'{string.Join("", round.SwitchedLetters).Replace(' ', '?')}' échangé");
                }
                else
                {
                    roundFormattedString = MakeFormatted($"{round.SwitchedLetters.Count()} let. éch.");
                }
            }
            else if (round.HasRoundBeenSkipped)
            {
                roundFormattedString = MakeFormatted("Tour passé");
            }
            return Concat(MakeFormatted(" > "), roundFormattedString);
        }
    }
}
