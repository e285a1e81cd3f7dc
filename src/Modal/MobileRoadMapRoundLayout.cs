/*
 * Fills one row of a mobile game roadmap, either for a played round or for the final reliquate
 * row, reading scores and hand letters from the UI manager's current client. Init formats the
 * round's hand, word or rejected letters, position, points, penalty, cumulative score and times,
 * and hides the parts that do not apply. InitAsReliquate shows the remaining hand and the
 * end-of-game point adjustments. Both start with InitPlayerLayout, which colours and offsets the
 * row by player side.
 */
using System;
using System.Linq;
using Board;
using ClientServer;
using Managers;
using Tools;
using Modal;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class MobileRoadMapRoundLayout : MonoBehaviour
    {
        public const int RoundLayoutLineHeight = 40;
        public const int RoundLayoutPadding = 10;

        public TMPro.TMP_Text roundNumText = null;
        public TMPro.TMP_Text handLettersText = null;
        public TMPro.TMP_Text penaltyText = null;

        public TMPro.TMP_Text wordText = null;
        public TMPro.TMP_Text positionText = null;
        public TMPro.TMP_Text pointsText = null;
        public TMPro.TMP_Text cumulText = null;

        public TMPro.TMP_Text roundTimeText = null;
        public TMPro.TMP_Text stillTimeText = null;

        public GameObject penaltyLayout = null;
        public GameObject timesLayout = null;

        public GameObject positionLayout = null;
        public GameObject pointsLayout = null;
 
        public Image backgroundImage = null;
        public HorizontalLayoutGroup mainLayout = null;
        public HorizontalLayoutGroup insideLayout = null;
 
        private static ClassicClient CurrentClient => Managers.UiManager.CommonUiManager.CurrentClient;
        
        private static Color LeftPlayerBackgroundColor => Colors.TryParseRgbaColor("#6EB69F");
        private static Color RightPlayerBackgroundColor => Colors.TryParseRgbaColor("#6EA9B6");

        /// <summary>
        /// Two text lines in delayed games and three otherwise, plus padding above and below: 3 *
        /// 40 + 2 * 10 = 140, or 100 when delayed.
        /// </summary>
        public static int GetHeight(bool isDelayedGame)
        {
            return (isDelayedGame ? 2 : 3) * RoundLayoutLineHeight + 2 * RoundLayoutPadding;
        }

        /// <summary>
        /// One line plus both paddings: 40 + 20 = 60.
        /// </summary>
        public static int GetReliquateHeight()
        {
            return RoundLayoutLineHeight + 2 * RoundLayoutPadding;
        }
        
        public void Init(int roundNumber, bool isLeft, ClassicRoundResult roundResult, int cumul, int timeLeftMs, ClassicRoundResult previousOpponentRound, bool isSinglePlayerRoadmap, bool isDelayedGame, bool isGameEnded)
        {
            InitPlayerLayout(isLeft, isSinglePlayerRoadmap);

            // Two-digit format, so round 7 shows as 07.
            roundNumText.text = $"{roundNumber:00}";
            handLettersText.text = GetHandLettersText(roundResult, isGameEnded);

            GetPlayedWord(roundResult, isGameEnded, out var wordOrRejectedLetters, out var positionStr, out var pointsStr);
            var success = roundResult.HasWordBeenValidated;

            // An empty result from GetPlayedWord, meaning no word, switch or forfeit, is shown as
            // a passed turn.
            wordText.text = string.IsNullOrWhiteSpace(wordOrRejectedLetters) ? TextTool.MakeBoldAndItalicAndRed("&&Tour passé&&") : wordOrRejectedLetters;
            positionText.text = positionStr;
            pointsText.text = pointsStr;
            // Position and points exist only for a validated word, so both layouts are hidden
            // otherwise.
            positionLayout.SetActive(success);
            pointsLayout.SetActive(success);
            var penaltyString = GetPenaltyText(roundResult, previousOpponentRound);
            penaltyText.text = penaltyString;
            // Penalties are never shown in delayed games, even when GetPenaltyText returns points.
            penaltyLayout.SetActive(!isDelayedGame && !string.IsNullOrEmpty(penaltyString));

            cumulText.text = TextTool.WithBoldFont(cumul.ToString());
            timesLayout.SetActive(!isDelayedGame);
            // A round with no recorded time leaves both time fields blank.
            roundTimeText.text = roundResult.TimeMs > 0 ? TimeTool.FormatRoadmapMsToMinSec(roundResult.TimeMs) : "";
            stillTimeText.text = roundResult.TimeMs > 0 ? TimeTool.FormatRoadmapMsToMinSec(timeLeftMs) : "";
        }

        public void InitAsReliquate(string playerId, bool isLeft, bool isSinglePlayerRoadmap)
        {
            InitPlayerLayout(isLeft, isSinglePlayerRoadmap);

            var handLetters = CurrentClient.GetCurrentHandLetters(playerId);

            // Shows "-" when the hand is null or empty.
            handLettersText.text = handLetters?.LettersNumber > 0 ? handLetters.AlphaSortedHandLettersStringQuestionMark : "-";
            // Null results, for a forfeit or when nothing applies, fall back to +0 and -0.
            pointsText.text = GetReliquatePointsToAddText(playerId) ?? "+0";
            penaltyText.text = GetReliquatePointsToRemoveText(playerId) ?? "-0";

            cumulText.text = TextTool.WithBoldFont(((int)CurrentClient.GetScore(playerId)).ToString());
        }

        private void InitPlayerLayout(bool isLeft, bool isSinglePlayerRoadmap)
        {
            backgroundImage.color = isLeft ? LeftPlayerBackgroundColor : RightPlayerBackgroundColor;
            // In a two-player roadmap, left rows get 50 right padding and right rows get 50 left
            // padding and reverse their children; single-player rows get neither.
            mainLayout.padding = new RectOffset((isSinglePlayerRoadmap || isLeft) ? 0 : 50, (isSinglePlayerRoadmap || !isLeft) ? 0 : 50, 0, 0);
            insideLayout.reverseArrangement = !isSinglePlayerRoadmap && !isLeft;
        }

        private static void GetPlayedWord(ClassicRoundResult roundResult, bool isGameEnded, out string wordOrRejectedLetters, out string positionStr, out string pointsStr)
        {
            if (roundResult.HasWordBeenValidated)
            {
                var newWord = roundResult.BuildNewWord;
                var contestIsRight = roundResult.HasBeenRightlyContested;
                var coloredResult = TextTool.GetJokerColoredWord(TextTool.DefaultPlainTextFontType, newWord, isGameEnded, 24d, true);
                // A rightly contested word is still shown, but wrapped in parentheses along with
                // its position and points.
                if (contestIsRight)
                {
                    coloredResult.Spans.Insert(0, new(){Text = "(", FontSize = 24d, FontType = TextTool.DefaultPlainTextFontType});
                    coloredResult.Spans.Add(new(){Text = ")", FontSize = 24d, FontType = TextTool.DefaultPlainTextFontType});
                }

                wordOrRejectedLetters = coloredResult.ToString();
                positionStr = $"{(contestIsRight ? "(" : "")}{newWord.PositionString}{(contestIsRight ? ")" : "")}";
                pointsStr = $"{(contestIsRight ? "(" : "")}{newWord.Points}{(contestIsRight ? ")" : "")}";
            }
            else
            {
                positionStr = "";
                pointsStr = "";

                if (roundResult.HasLettersBeenSwitched)
                {
                    if (CanDisplayPrivateInformation(roundResult, isGameEnded))
                    {
                        // Spaces in the switched letters are shown as ?.
                        var switchedLettersStr = string.Join("", roundResult.SwitchedLetters).Replace(' ', '?');
                        wordOrRejectedLetters = TextTool.MakeBoldAndItalicAndRed($"&&-{switchedLettersStr}&&");
                    }
                    else
                    {
                        // Without access to the letters, only their count is shown, through
                        // HandlePlural.
                        wordOrRejectedLetters = TextTool.MakeBoldAndItalicAndRed($"&&- {TextTool.HandlePlural(roundResult.SwitchedLetters.Count(), "lettre")}&&");
                    }
                }
                else if (roundResult.ForfeitedDuringItsTurn)
                {
                    wordOrRejectedLetters = TextTool.MakeBold("//Abandon//");
                }
                else
                {
                    // Init displays this empty string as a passed turn.
                    wordOrRejectedLetters = "";
                }
            }
        }

        private static string GetHandLettersText(ClassicRoundResult roundResult, bool isGameEnded)
        {
            if (!CanDisplayPrivateInformation(roundResult, isGameEnded))
            {
                return "-";
            }

            return roundResult.HandLetters?.HandLettersStringQuestionMark ?? "-";
        }

        private static bool CanDisplayPrivateInformation(ClassicRoundResult roundResult, bool isGameEnded)
        {
            // Private information is visible once the game has ended, to spectators or players
            // waiting for a new game, and for the viewer's own rounds.
            return isGameEnded || CurrentClient.IsSpectatingOrWaitingForNewGame || roundResult.PlayerId.Equals(CurrentClient.PlayerId);
        }
        
        private static string GetReliquatePointsToAddText(string playerId)
        {
            var playerDidHisReliquate = !CurrentClient.IsForfeit(playerId) && !CurrentClient.WonByForfeit(playerId);
            // Points are added only for a player who neither forfeited nor won by forfeit, and
            // only when some player ran out of letters at game end; otherwise the result is null.
            return playerDidHisReliquate && (CurrentClient.SomePlayerRanOutOfLettersAtGameEnd) ? "+" + CurrentClient.GetOtherPlayersReliquatePoints(playerId) : null;
        }

        private static string GetReliquatePointsToRemoveText(string playerId)
        {
            var playerDidHisReliquate = !CurrentClient.IsForfeit(playerId) && !CurrentClient.WonByForfeit(playerId);
            var handLetters = CurrentClient.GetCurrentHandLetters(playerId);
            // Subtracts the hand's points under the same forfeit condition, whenever hand letters
            // exist.
            return playerDidHisReliquate && handLetters != null ? "-" + handLetters.HandPoints : null;
        }
        
        private static string GetPenaltyText(ClassicRoundResult roundResult, ClassicRoundResult previousOpponentRound)
        {
            int penaltyPoints = 0;
            // A wrong contest in the opponent's previous round is charged to this round.
            if (previousOpponentRound is { HasBeenWronglyContested: true })
            {
                penaltyPoints += Mathf.Abs(CurrentClient.ContestPenaltyPoints);
            }

            if (roundResult.AdditionalMinuteTriggered)
            {
                penaltyPoints += Mathf.Abs(CurrentClient.AdditionalMinutePenaltyPoints);
            }

            // Mathf.Abs makes the sign of the configured penalties irrelevant: a contest penalty
            // of 5 and an extra-minute penalty of -10 give -15, and zero gives an empty string.
            return penaltyPoints > 0 ? $"-{penaltyPoints}" : "";
        }
    }
}
