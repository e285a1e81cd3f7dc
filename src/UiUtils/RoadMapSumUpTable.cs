/*
 * Builds the road-map summary as a title row for two players followed by statistic rows, each
 * holding the left player's value, a label and the right player's value. Init clears the layout,
 * sets spacing, adds the title row, styles background and border by platform, then calls InitRows,
 * which derives every value from the round-result dictionary and the current client. Most helpers
 * filter rounds by player id and count or sum a property, usually only over words that were
 * validated and not rightly contested. A null right player leaves each right-hand value empty.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Board;
using ClientServer;
using Modal;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UiUtils
{
    public class RoadMapSumUpTable : MonoBehaviour
    {
        public VerticalLayoutGroup rowsLayout;

        public GameObject roadMapSumUpRowPrefab;

        public GameObject mobileRoadMapSumUpRowPrefab;

        public Image backgroundImage;

        public Image border;

        public static float RowsSpacing => PlatformTool.IsMobile ? RoadMapGlobalTable.MobileSpacing : RoadMapGlobalTable.Spacing;

        private static ClassicClient CurrentClient => Managers.UiManager.CommonUiManager.CurrentClient;

        public void Init(OnlinePlayer leftPlayer, OnlinePlayer rightPlayer, Dictionary<int, ClassicRoundResult> roundResults, bool isGameEnded)
        {
            // Clearing first means a second Init rebuilds the table instead of appending to the
            // rows from an earlier call.
            ClearLayout();

            SetSpacing();

            // The title row is created before InitRows so it stays the first child of the vertical
            // layout.
            InstantiateRow().InitAsTitle(leftPlayer, rightPlayer);

            backgroundImage.color = PlatformTool.IsMobile ? Color.clear : Color.black;
            border.gameObject.SetActive(!PlatformTool.IsMobile);

            InitRows(leftPlayer, rightPlayer, roundResults, isGameEnded);
        }

        private void SetSpacing()
        {
            rowsLayout.spacing = RowsSpacing;
        }

        private void InstantiateRow(string leftInfo, string centerInfo, string rightInfo)
        {
            InstantiateRow().Init(leftInfo, centerInfo, rightInfo);
        }

        private RoadMapSumUpRow InstantiateRow()
        {
            return InstantiateTool.InstantiatePrefab<RoadMapSumUpRow>(PlatformTool.IsMobile ? mobileRoadMapSumUpRowPrefab : roadMapSumUpRowPrefab, rowsLayout.gameObject);
        }

        private void ClearLayout()
        {
            LayoutTool.ClearChildren(rowsLayout.gameObject);
        }

        /// <summary>
        /// Counts the rows InitRows adds after the title: nine always, plus, for an ended game, two
        /// on desktop (a blank spacer and Reliquat) or one on mobile. An ended desktop game gives 9
        /// + 2 = 11.
        /// </summary>
        public static int GetRowsNumber(bool isGameEnded)
        {
            return 9 + (isGameEnded
                ? PlatformTool.IsMobile ? 1 : 2
                : 0);
        }

        private void InitRows(IOnlinePlayer leftPlayer, IOnlinePlayer rightPlayer, Dictionary<int, ClassicRoundResult> roundResults, bool isGameEnded)
        {
            // Scores are formatted with the invariant culture so their digits do not depend on the
            // device locale.
            InstantiateRow(CurrentClient.GetScore(leftPlayer.Id).ToString(CultureInfo.InvariantCulture), "Score", rightPlayer != null ? CurrentClient.GetScore(rightPlayer.Id).ToString(CultureInfo.InvariantCulture) : "");
            InstantiateRow(GetScrabblesNumber(leftPlayer.Id, roundResults).ToString(), "Scrabbles", rightPlayer != null ? GetScrabblesNumber(rightPlayer.Id, roundResults).ToString() : "");
            InstantiateRow(GetUsedJokersText(leftPlayer.Id, roundResults), "Jokers", rightPlayer != null ? GetUsedJokersText(rightPlayer.Id, roundResults) : "");
            InstantiateRow(GetUsedExpensiveLettersText(leftPlayer.Id, roundResults), "Lettres chères", rightPlayer != null ? GetUsedExpensiveLettersText(rightPlayer.Id, roundResults) : "");
            InstantiateRow(GetSumupRoundsNumber(leftPlayer.Id, roundResults, isGameEnded).ToString(), "Coups", rightPlayer != null ? GetSumupRoundsNumber(rightPlayer.Id, roundResults, isGameEnded).ToString() : "");
            InstantiateRow(GetRejectsNumber(leftPlayer.Id, roundResults).ToString(), "Nb rejets", rightPlayer != null ? GetRejectsNumber(rightPlayer.Id, roundResults).ToString() : "");
            InstantiateRow(GetContestsNumber(leftPlayer.Id, roundResults).ToString(), "Contestations", rightPlayer != null ? GetContestsNumber(rightPlayer.Id, roundResults).ToString() : "");
            InstantiateRow(GetPenaltiesAmount(leftPlayer.Id, CurrentClient.IsDelayedGame, roundResults).ToString(), "Pénalités", rightPlayer != null ? GetPenaltiesAmount(rightPlayer.Id, CurrentClient.IsDelayedGame, roundResults).ToString() : "");
            InstantiateRow(GetPlayedLettersNumber(leftPlayer.Id, roundResults).ToString(), "Lettres jouées", rightPlayer != null ? GetPlayedLettersNumber(rightPlayer.Id, roundResults).ToString() : "");

            // The leftover-hand row appears only for an ended game, and desktop puts an empty
            // spacer row before it.
            if (isGameEnded)
            {
                if (!PlatformTool.IsMobile)
                {
                    InstantiateRow("", "", "");
                }

                InstantiateRow(GetReliquateLettersText(leftPlayer.Id), "Reliquat", rightPlayer != null ? GetReliquateLettersText(rightPlayer.Id) : "");
            }
        }

        private static int GetScrabblesNumber(string playerId, Dictionary<int, ClassicRoundResult> roundResults)
        {
            return roundResults.Values.Count(roundResult => roundResult.PlayerId.Equals(playerId) &&
                                                            roundResult.HasWordBeenValidated &&
                                                            !roundResult.HasBeenRightlyContested &&
                                                            roundResult.Word.IsScrabble);
        }

        /// <summary>
        /// Walks the player's rounds in the order roundResults.Values yields them and stops at the
        /// first round whose time expired. A played round adds one plus any skips held back before
        /// it. While the game runs a skip counts at once; once it has ended, skips are held back
        /// and dropped if no played round follows. On an ended game, played, skipped, played,
        /// skipped gives 1, then 1 + 1 + 1 = 3, and the last skip is dropped; a running game gives
        /// 4.
        /// </summary>
        private static int GetSumupRoundsNumber(string playerId, Dictionary<int, ClassicRoundResult> roundResults, bool isGameEnded)
        {
            var sumupRoundsNumber = 0;
            var lastSumupRoundNumber = 0;

            foreach (var roundResult in roundResults.Values.Where(roundResult => roundResult.PlayerId.Equals(playerId)))
            {
                if (roundResult.HasTimeExpired)
                {
                    return sumupRoundsNumber;
                }

                if (!roundResult.HasRoundBeenSkipped)
                {
                    sumupRoundsNumber += 1 + lastSumupRoundNumber;
                    lastSumupRoundNumber = 0;
                }
                else if (isGameEnded)
                {
                    lastSumupRoundNumber++;
                }
                else
                {
                    sumupRoundsNumber++;
                }
            }

            return sumupRoundsNumber;
        }

        /// <summary>
        /// Gathers joker replacement letters from the accepted rounds whose word reports joker use,
        /// passing each round's LettersOnBoardYetIndices to both calls. The result is the count
        /// followed by the letters in round order, so two jokers standing for E and S give "2 (ES)"
        /// and none gives "0".
        /// </summary>
        private static string GetUsedJokersText(string playerId, Dictionary<int, ClassicRoundResult> roundResults)
        {
            var usedJokerReplacementLetters = new List<char>();
            foreach (var roundResult in roundResults.Values.Where(roundResult =>
                         roundResult.PlayerId.Equals(playerId) && roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested &&
                         roundResult.Word.DidUseJoker(roundResult.LettersOnBoardYetIndices)))
            {
                usedJokerReplacementLetters.AddRange(roundResult.Word.GetUsedJokerReplacementLetters(roundResult.LettersOnBoardYetIndices));
            }

            return usedJokerReplacementLetters.Count + (usedJokerReplacementLetters.Any() ? " (" + string.Join("", usedJokerReplacementLetters) + ")" : "");
        }

        private static string GetUsedExpensiveLettersText(string playerId, Dictionary<int, ClassicRoundResult> roundResults)
        {
            var usedExpensiveLetters = new List<char>();
            foreach (var roundResult in roundResults.Values.Where(roundResult =>
                         roundResult.PlayerId.Equals(playerId) && roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested))
            {
                usedExpensiveLetters.AddRange(roundResult.Word.GetExpensiveLettersFromHand(roundResult.LettersOnBoardYetIndices));
            }

            // Letters are sorted before joining, so K, Z and W gathered across rounds show as "3
            // (KWZ)"; an empty list gives just "0".
            usedExpensiveLetters.Sort();

            return usedExpensiveLetters.Count + (usedExpensiveLetters.Any() ? " (" + string.Join("", usedExpensiveLetters) + ")" : "");
        }

        private static int GetRejectsNumber(string playerId, Dictionary<int, ClassicRoundResult> roundResults)
        {
            // A reject is a round of this player in which letters were switched.
            return roundResults.Values.Count(roundResult => roundResult.PlayerId.Equals(playerId) && roundResult.HasLettersBeenSwitched);
        }

        private static int GetContestsNumber(string playerId, Dictionary<int, ClassicRoundResult> roundResults)
        {
            // Counts rounds of any other player whose contest state is CONTESTED, so the result
            // comes only from rounds the given player did not play.
            return roundResults.Values.Count(roundResult => !roundResult.PlayerId.Equals(playerId) && roundResult.ContestState == ContestState.CONTESTED);
        }

        private static int GetPenaltiesAmount(string playerId, bool isDelayedGame, Dictionary<int, ClassicRoundResult> roundResults)
        {
            // Every round adds to the sum: the player's own rounds use the settings-based penalty
            // with the delayed-game flag, and other players' rounds use the amount computed from
            // the client's contest penalty points.
            return roundResults.Values.Sum(roundResult => roundResult.PlayerId.Equals(playerId)
                ? roundResult.ComputePlayerPenaltiesAmount(CurrentClient.Settings, isDelayedGame)
                : roundResult.ComputeOtherPlayerPenaltiesAmount(CurrentClient.ContestPenaltyPoints));
        }

        private static int GetPlayedLettersNumber(string playerId, Dictionary<int, ClassicRoundResult> roundResults)
        {
            // Sums the hand letters used in each accepted word of this player.
            return roundResults.Values.Where(roundResult => roundResult.PlayerId.Equals(playerId) && roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested)
                .Sum(roundResult => roundResult.HandWordLettersUsed.Count);
        }

        private static string GetReliquateLettersText(string playerId)
        {
            var handLetters = CurrentClient.GetCurrentHandLetters(playerId);

            // Reads the player's current hand from the client; zero or fewer letters shows "-",
            // otherwise the count followed by AlphaSortedHandLettersStringQuestionMark in
            // parentheses.
            return handLetters.LettersNumber <= 0 ? "-" : handLetters.LettersNumber + " (" + handLetters.AlphaSortedHandLettersStringQuestionMark + ")";
        }
    }
}
