/*
 * Keeps only the last move, made of the hand it was played from and its move result, plus a round
 * counter. AddMove replaces the previous move and increments the counter, and the choose methods
 * record which solution of that move was picked. The derived accessors return null until a move
 * has been recorded.
 */
using ClientServer;
using Newtonsoft.Json;
using System;
using Tools;
using Serializable = System.SerializableAttribute;

namespace Board
{
    [@Serializable]
    public sealed class WordsHistory
    {
        [JsonProperty("last_history_move")] public HistoryMove LastHistoryMove { get; set; } = null;
        [JsonProperty("round_num")] public int RoundNumber { get; set; } = 0;

        [JsonIgnore] public HandLetters PreviousHand => LastHistoryMove?.HandLetters;
        [JsonIgnore] public NewWord LastMove => LastMoveResult?.CurrentMove;
        [JsonIgnore] public MoveResult LastMoveResult => LastHistoryMove?.MoveResult;

        public WordsHistory()
        { }

        public WordsHistory(WordsHistory wordsHistory)
        {
            // Builds new HandLetters and MoveResult instances from the source's. A null hand stays
            // null, and no move means only the round number is taken.
            HistoryMove lastHistoryMove = wordsHistory.LastHistoryMove;
            if (lastHistoryMove != null)
            {
                HandLetters prevHandLetters = (lastHistoryMove.HandLetters == null) ? null : new HandLetters(lastHistoryMove.HandLetters);
                LastHistoryMove = new HistoryMove(prevHandLetters, new MoveResult(lastHistoryMove.MoveResult));
            }
            RoundNumber = wordsHistory.RoundNumber;
        }

        public WordsHistory(HistoryMove lastHistoryMove, int roundNumber)
        {
            LastHistoryMove = lastHistoryMove;
            RoundNumber = roundNumber;
        }

        public void AddMove(SolutionsList bestWords, HandLetters handLetters)
        {
            // The hand is wrapped in a new HandLetters before storing, and each call adds one
            // round.
            LastHistoryMove = new HistoryMove(new HandLetters(handLetters), new MoveResult(bestWords));
            RoundNumber++;
        }

        public NewWord ChooseWordAt(int i)
        {
            // A move must have been recorded. Setting the index makes LastMove return the chosen
            // solution.
            AssertTool.AssertNotNull(LastMoveResult);
            LastMoveResult.ChosenWordIndex = i;
            return LastMove;
        }

        public void ChooseWord(NewWord newWord)
        {
            AssertTool.AssertNotNull(LastMoveResult);
            LastMoveResult.SetWordIndexFromNewWord(newWord);
        }
    }
}
