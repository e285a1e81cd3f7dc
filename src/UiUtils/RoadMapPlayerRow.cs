/*
 * Renders one row of a player's round-by-round score sheet in four modes: a title row, a blank
 * filler row, a played-round row, or a final row for letters left in hand. Each public entry point
 * first runs the private Init to set alignment, spacing, fonts and time-column visibility, then
 * fills the cells. All game data is read from CommonUiManager.CurrentClient. A round's rack and
 * swapped letters are hidden unless the game has ended, the client is spectating or waiting for a
 * new game, or the round belongs to the local player.
 */
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Managers.UiManager;
using Modal;
using Tools;
using TMPro;
using Board;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class RoadMapPlayerRow : MonoBehaviour
    {
        public HorizontalLayoutGroup rowLayout;
        public TMP_Text roundText;
        public TMP_Text tirageText;
        public TMP_Text wordText;
        public TMP_Text positionText;
        public TMP_Text ptsText;
        public TMP_Text penaltyText;
        public TMP_Text cumulText;
        public TMP_Text timeText;
        public TMP_Text stillTimeText;
        public GameObject timeTextLayout;
        public GameObject stillTimeTextLayout;

        /// <summary>
        /// Read on every access, so rows always reflect whichever client is current at that moment.
        /// </summary>
        private static ClassicClient CurrentClient => CommonUiManager.CurrentClient;

        private void Init(bool isTitleRow, bool includeSumUp, bool isDelayedGame)
        {

            SetAlignment(isTitleRow);

            SetSpacing();

            InitTexts();

            // The round-time column is hidden for delayed games and in sum-up mode. The
            // remaining-time column is hidden only for delayed games.
            timeTextLayout.SetActive(!isDelayedGame && !includeSumUp);
            stillTimeTextLayout.SetActive(!isDelayedGame);
        }

		private void InitTexts()
		{
			var fontAsset = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);

			roundText.font = fontAsset;
			tirageText.font = fontAsset;
			wordText.font = fontAsset;
			positionText.font = fontAsset;
			ptsText.font = fontAsset;
			penaltyText.font = fontAsset;
			cumulText.font = fontAsset;
			timeText.font = fontAsset;
			stillTimeText.font = fontAsset;

			// The fixed size 24 matches the 24d span size used for played words in GetPlayedWord.
			roundText.fontSize = 24;
			tirageText.fontSize = 24;
			wordText.fontSize = 24;
			positionText.fontSize = 24;
			ptsText.fontSize = 24;
			penaltyText.fontSize = 24;
			cumulText.fontSize = 24;
			timeText.fontSize = 24;
			stillTimeText.fontSize = 24;
		}

        public void InitAsTitle(bool includeSumUp, bool isDelayedGame)
        {
            // Only layout is set here; the cells keep whatever text the prefab carries.
            this.Init(true, includeSumUp, isDelayedGame);
        }

        public void InitAsEmpty(bool includeSumUp, bool isDelayedGame)
        {
            // All cells are then blanked, giving a spacer row.
            this.Init(false, includeSumUp, isDelayedGame);

            InitEmptyRoundRow();
        }
        
        public void Init(int overallRoundNum, int playerRoundIndex, int playerCumul,
            bool additionalMinuteTriggered, int timeLeft,
            Dictionary<int, ClassicRoundResult> roundResults, ClassicRoundResult roundResult,
            bool includeSumup, bool isGameEnded, bool isDelayedGame)
        {
            this.Init(false, includeSumup, isDelayedGame);

            InitRoundRow(overallRoundNum, playerRoundIndex, playerCumul, additionalMinuteTriggered,
                                         timeLeft, roundResults, roundResult,
                                         includeSumup, isGameEnded);
        }

        public void InitAsLastRow(string playerId, bool includeSumup, bool isDelayedGame)
        {
            this.Init(false, includeSumup, isDelayedGame);

            InitLastRow(playerId);
        }

        /// <summary>
        /// Final row: the letters still in hand, the bonus gained from other players' leftovers,
        /// the deduction for this player's own leftovers, and the final score in bold.
        /// </summary>
        private void InitLastRow(string playerId)
		{
			roundText.text = "";
			tirageText.text = "Reliquat";
            wordText.text = GetCurrentReliquateHandLetters(playerId);
            positionText.text = "";
            ptsText.text = GetReliquatePointsToAddStr(playerId);
            penaltyText.text = GetReliquatePointsToRemoveStr(playerId);
            // The score is truncated to an int before display.
            cumulText.text = TextTool.WithBoldFont(((int)CurrentClient.GetScore(playerId)).ToString());
            timeText.text = "";
            stillTimeText.text = "";
        }

        private static string GetCurrentReliquateHandLetters(string playerId)
        {
            var currentHandLetters = CurrentClient.GetCurrentHandLetters(playerId);

            // A hand with zero or fewer letters shows "-" instead of an empty string.
            if (currentHandLetters.LettersNumber <= 0)
            {
                return "-";
            }

            return currentHandLetters.AlphaSortedHandLettersStringQuestionMark;
        }
        private static string GetReliquatePointsToAddStr(string playerId)
        {
            // The bonus is shown only when no forfeit involves this player and some player emptied
            // their rack at game end. It is prefixed with "+", so 7 points display as "+7".
            if (CurrentClient.IsForfeit(playerId) || CurrentClient.WonByForfeit(playerId) || !CurrentClient.SomePlayerRanOutOfLettersAtGameEnd)
            {
                return "";
            }

            return "+" + CurrentClient.GetOtherPlayersReliquatePoints(playerId).ToString();
        }

        private static string GetReliquatePointsToRemoveStr(string playerId)
        {
            // The deduction is shown whenever the player neither forfeited nor won by forfeit,
            // even with an empty hand; zero points then display as "-0".
            var needToDeducePoints = !CurrentClient.IsForfeit(playerId) && !CurrentClient.WonByForfeit(playerId);
            var currentHandLetters = CurrentClient.GetCurrentHandLetters(playerId);

            if (!needToDeducePoints)
            {
                return "";
            }

            return "-" + currentHandLetters.HandPoints;
        }

        /// <summary>
        /// playerRoundIndex is zero-based, so the first round shown is 1. playerCumul and timeLeft
        /// arrive already computed by the table.
        /// </summary>
        private void InitRoundRow(int overallRoundNum, int playerRoundIndex, int playerCumul,
            bool additionalMinuteTriggered, int timeLeft,
            Dictionary<int, ClassicRoundResult> roundResults, ClassicRoundResult roundResult,
            bool includeSumup, bool isGameEnded)
        {
            roundText.text = TextTool.WithBoldFont((playerRoundIndex + 1).ToString());
            tirageText.text = GetTirageText(roundResult, isGameEnded);
            GetPlayedWord(roundResult, isGameEnded,
                out var wordOrRejectedLetters, out var positionStr, out var pointsStr);
            wordText.text = wordOrRejectedLetters;
            positionText.text = positionStr;
            ptsText.text = pointsStr;

            // roundResults is keyed by overall round number starting at 1. The preceding overall
            // round counts only if it belongs to a different player.
            var prevRoundResult = overallRoundNum > 1
                                  && !roundResults[overallRoundNum - 1].PlayerId.Equals(roundResult.PlayerId)
                ? roundResults[overallRoundNum - 1]
                : null;

            var contestPenaltyPointsStr = "";
            // A wrong contest recorded on that preceding round appears as a penalty on this row.
            if (prevRoundResult != null && prevRoundResult.HasBeenWronglyContested)
            {
                // The absolute value is taken, so the sign of the setting does not matter; a value
                // of 0 adds nothing.
                var contestPenaltyPoints = Mathf.Abs(CurrentClient.ContestPenaltyPoints);
                contestPenaltyPointsStr += contestPenaltyPoints > 0 ? "-" + contestPenaltyPoints : "";
            }

            // This uses the current round's own flag, not the cumulative additionalMinuteTriggered
            // parameter.
            var additionalMinuteDurationStr = roundResult.AdditionalMinuteTriggered
                ? "-" + Mathf.Abs(CurrentClient.AdditionalMinutePenaltyPoints)
                : "";

            // The slash appears only when both penalties exist. Example: contest 10 and extra
            // minute 5 give "-10/-5".
            var separation = !string.IsNullOrEmpty(contestPenaltyPointsStr)
                             && !string.IsNullOrEmpty(additionalMinuteDurationStr)
                ? "/"
                : "";
            penaltyText.text = contestPenaltyPointsStr + separation + additionalMinuteDurationStr;
            cumulText.text = playerCumul.ToString();
            var durationMs = roundResult.TimeMs;
            timeText.text = includeSumup ? "" : TimeTool.FormatMsToHourMinSec(durationMs);

            // The cumulative flag wraps the remaining time in parentheses on every row from the
            // first extra minute onward.
            var stillTimeLeft = (additionalMinuteTriggered ? "(" : "")
                                 + TimeTool.FormatMsToHourMinSec(timeLeft) + (additionalMinuteTriggered ? ")" : "");
            stillTimeText.text = stillTimeLeft;
        }

        private void InitEmptyRoundRow()
        {
            roundText.text = "";
            tirageText.text = "";
            wordText.text = "";
            positionText.text = "";
            ptsText.text = "";
            penaltyText.text = "";
            cumulText.text = "";
            timeText.text = "";
            stillTimeText.text = "";
        }

        /// <summary>
        /// Produces the word, position and points cells. A validated word fills all three. A letter
        /// swap or a forfeit fills only the word cell. Any other round leaves all three empty.
        /// </summary>
        private static void GetPlayedWord(ClassicRoundResult roundResult, bool isGameEnded,
            out string wordOrRejectedLetters, out string positionStr, out string pointsStr, bool wordInBold = false)
        {
            if (roundResult.HasWordBeenValidated)
            {
                var newWord = roundResult.BuildNewWord;
                var isWordContested = roundResult.HasBeenRightlyContested;
                // The word is bolded when asked, or when the move is a scrabble.
                var jokerColoredWord = TextTool.GetJokerColoredWord(TextTool.DefaultPlainTextFontType, newWord, isGameEnded, 24d, wordInBold || newWord.IsScrabble);
                // A rightly contested word is wrapped in parentheses, and so are its position and
                // points, to show they did not count.
                if (isWordContested)
                {
                    jokerColoredWord.Spans
                        .Insert(0, new Utils.Span { Text = "(", FontSize = 24d, FontType = TextTool.DefaultPlainTextFontType, Bold = false, Italic = false }); // Add the opening parenthesis
                    jokerColoredWord.Spans.Add(new Utils.Span { Text = ")", FontSize = 24d, FontType = TextTool.DefaultPlainTextFontType, Bold = false, Italic = false }); // Add the closing parenthesis
                }

                wordOrRejectedLetters = jokerColoredWord.ToString();
                positionStr = (isWordContested ? "(" : "") 
                              + newWord.PositionString + (isWordContested ? ")" : "");
                pointsStr = (isWordContested ? "(" : "") 
                            + newWord.Points + (isWordContested ? ")" : "");
                return;
            }

            pointsStr = "";
            positionStr = "";
            if (roundResult.HasLettersBeenSwitched)
            {
                if (CanDisplayPrivateInformation(roundResult, isGameEnded))
                {
                    // The swapped letters are written out, with each space turned into '?'.
                    wordOrRejectedLetters = TextTool.MakeBoldAndItalicAndRed("&&-" + string.Join("", roundResult.SwitchedLetters).Replace(' ', '?') + "&&");
                }
                else
                {
                    // When the letters must stay private, only their count is shown, via the
                    // pluralised word "lettre".
                    wordOrRejectedLetters = TextTool.MakeBoldAndItalicAndRed("&&- "
                                            + TextTool.HandlePlural(roundResult.SwitchedLetters.Count(), "lettre") + "&&");
                }

                return;
            }

            if (roundResult.ForfeitedDuringItsTurn)
            {
                wordOrRejectedLetters = TextTool.MakeBold("//Abandon//");
                return;
            }
            
            wordOrRejectedLetters = "";
        }

        private static string GetTirageText(ClassicRoundResult roundResult, bool isGameEnded)
        {
            // The rack is hidden under the same privacy rule as swapped letters.
            if(!CanDisplayPrivateInformation(roundResult, isGameEnded))
            {
                return "";
            }
            return roundResult.HandLetters.HandLettersStringQuestionMark;
        }

        private static bool CanDisplayPrivateInformation(ClassicRoundResult roundResult, bool isGameEnded)
        {
            // Any one of the three conditions is enough to reveal a round's letters.
            return isGameEnded || CurrentClient.IsSpectatingOrWaitingForNewGame || IsMyRound(roundResult);
        }

        private static bool IsMyRound(ClassicRoundResult classicRoundResult)
        {
            return CurrentClient.PlayerId.Equals(classicRoundResult.PlayerId);
        }

        private void SetSpacing()
        {
            rowLayout.spacing = RoadMapGlobalTable.Spacing;
        }

        private void SetAlignment(bool isTitleRow)
        {
            // Title cells are all centred. In body rows the round number is right-aligned, the
            // rack and word are left-aligned, and the numeric columns are centred.
            roundText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.MidlineRight;
            tirageText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.MidlineLeft;
            wordText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.MidlineLeft;
            positionText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.Center;
            ptsText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.Center;
            penaltyText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.Center;
            cumulText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.Center;
            timeText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.Center;
            stillTimeText.alignment = isTitleRow ? TextAlignmentOptions.Center : TextAlignmentOptions.Center;
        }
    }
}
