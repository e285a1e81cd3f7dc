/*
 * Builds a duplicate-mode game on a fresh board by playing rounds one after another until the game
 * ends. GenerateGame calls CreateNewRound in a loop. Each call draws a hand, searches and sorts
 * the best moves, plays the top move on the shared board, and records the hand text and that word.
 * The board and hand are changed in place, so each round starts from the previous one's result. If
 * any round can't be built, the whole game is discarded and null is returned, even when earlier
 * rounds succeeded.
 */
using System.Collections.Generic;
using System.Linq;
using Board;
using Game;
using Managers.UiManager;
using static Board.HandLetters;

namespace Utils
{
    public static class GameGenerator
    {
        public class GameRound
        {
            public GameRound(string handLetters, NewWord bestWord)
            {
                HandLettersText = handLetters;
                BestWord= bestWord;
            }

            public string HandLettersText { get; }
            public NewWord BestWord { get; }
        }
        
        public class Game
        {
            public Game(List<GameRound> rounds, GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel)
            {
                Id = Tools.DatabaseTool.GenerateUuid;
                Rounds = rounds;
                GameSettings = gameSettings;
                IsJokerGame = isJokerGame;
                OdsNum = odsNum;
                VocLevel = vocLevel;
            }

            public string Id { get; }
            public List<GameRound> Rounds { get; }
            public GameSettings GameSettings { get; }
            public bool IsJokerGame { get; }
            public int OdsNum { get; }
            public VocLevel VocLevel { get; }

            /// <summary>
            /// Total points of every round's best word, that is, the score of a player who plays
            /// the top move each round.
            /// </summary>
            public int MaxScore => Rounds.Sum(round => round.BestWord.Points);
        }

        public static Game GenerateGame(GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel)
        {
            List<GameRound> rounds = new List<GameRound>();
            Board.Board board = new Board.Board();
            HandLetters handLetters = new HandLetters(gameSettings.PulledLettersNumber);
            bool roundCreated;
            GameRound round;

            do
            {
                round = CreateNewRound(board, handLetters, gameSettings, isJokerGame, odsNum, vocLevel);
                if (round != null)
                {
                    rounds.Add(round);
                }

                // A null round ends the loop. The while condition reads round.BestWord only after
                // roundCreated is true, because && short-circuits.
                roundCreated = round != null;
            } while (roundCreated && !GameUiManager.IsEndOfGame(board, handLetters, LettersPullMode.DUPLICATE, round.BestWord,  isJokerGame));

            // roundCreated is false here only when the last attempt failed, so a failure anywhere
            // yields null rather than a shorter game.
            Game newGame = roundCreated ? new Game(rounds, gameSettings, isJokerGame, odsNum, vocLevel) : null;
            return roundCreated ? newGame : null;
        }

        private static GameRound CreateNewRound(Board.Board board, HandLetters handLetters, GameSettings gameSettings,
            bool isJokerGame, int odsNum, VocLevel vocLevel)
        {
            // Snapshot of the hand before drawing. GetHandLettersText below compares it with the
            // hand after drawing to build the round's hand text.
            HandLetters handLettersBackup = new HandLetters(handLetters);
            // On commence par retirer une nouvelle main
            Triplet<GenerateHandResult, bool, VocLevel> foundResult = GenerateNewHand("tournament_game_generation", handLetters, 
                LettersPullMode.DUPLICATE, board, gameSettings, isJokerGame, odsNum, vocLevel);
            // Records whether this draw rejected the previous letters, so the hand text can
            // reflect it.
            bool lettersRejected = foundResult.first == GenerateHandResult.LETTERS_REJECTED;
            List<char> lettersPull = BaseLettersPull.GetLettersPull(board, handLetters);
            Dictionary<char, int> newHandLettersTable = handLetters.NewHandTable;
            // The search runs with VocLevel.ADULT whatever vocLevel was passed. The requested
            // level is applied only when sorting below.
            SolutionsList solutionsList = FindWordsHelper.FindBestMoves(board, newHandLettersTable, gameSettings,
                false, odsNum, VocLevel.ADULT);
            if (solutionsList.Empty)
            {
                Logger.Log("Aucune solution trouvée avec ces lettres");
                return null;
            }
            
            SolutionsList.SortSolutionsResult result = solutionsList.SortSolutions(false, LettersPullMode.DUPLICATE, isJokerGame,
                board, handLetters, lettersPull, odsNum,
                vocLevel
                , foundResult.third);

            // A non-null sort result marks these letters as unusable for a round. Its tag and
            // parameters are logged and no round is produced.
            if (result != null)
            {
                Logger.Log( result.Tag + " / " + result.FirstLogParam+ " / "+ result.SecondLogParam);
                return null;
            }
            
            string handLettersText = StoredMoveResult.GetHandLettersText(handLettersBackup, handLetters, lettersRejected, false, 0f).ToString();
            // After sorting, index 0 is the move that gets played and recorded as the round's best
            // word.
            NewWord newWord = solutionsList.Get(0);
            // Descendre les jokers si on est en jeu de joker
            NewWord copy;
            // In a joker game the recorded word is a copy taken before TryReplaceJokerLetter
            // changes newWord on the board. Otherwise both names refer to the same instance.
            if (isJokerGame)
            {
                copy = new NewWord(newWord);
                newWord.TryReplaceJokerLetter(board, handLetters);
            }
            else
            {
                copy = newWord;
            }
            
            // Places the move on the board and gets the resulting hand. Applying it to the shared
            // handLetters makes the next round draw from the letters left after this play.
            HandLetters newHandLetters = board.AddWord(handLetters, solutionsList, true, odsNum);
            handLetters.Apply(newHandLetters);
            return new GameRound(handLettersText, copy);
        }
    }
}
