using Board;
using Tools;

namespace Utils
{
    public static class StoredMoveResult
    {
        /// <summary>
        /// Draw text of a round: the letters kept from the previous rack, then the letters just
        /// drawn, jokers as '?'. "ABC+DEFG" when ABC were kept; "ABC-DEFGHIJ" when the rack ABC was
        /// rejected and a whole new one drawn; "DEFGHIJ" when nothing was kept. colored paints the
        /// drawn letters and a fontSize above 0 sets the text size (rich text); otherwise the text
        /// is plain.
        /// </summary>
        public static string GetHandLettersText(HandLetters oldHandLetters, HandLetters newHandLetters, bool lettersRejected,
            bool colored, float fontSize)
        {
            string oldLetters = oldHandLetters.HandLettersStringQuestionMark;
            string drawnLetters = lettersRejected
                ? newHandLetters.HandLettersStringQuestionMark
                : oldHandLetters.GetNewlyAddedLetters(newHandLetters).HandLettersStringQuestionMark;

            if (colored)
            {
                drawnLetters = TextTool.WithColor(drawnLetters, Colors.PrimaryColor);
            }

            string text = oldLetters.Length == 0 ? drawnLetters : oldLetters + (lettersRejected ? "-" : "+") + drawnLetters;
            return fontSize > 0 ? $"<size={fontSize}>{text}</size>" : text;
        }
    }
}
