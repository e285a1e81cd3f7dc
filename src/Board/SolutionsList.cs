/*
 * Holds the candidate moves (WeightedSolution entries) for one turn and ranks them. SortSolutions
 * picks a target score, marks every entry below it with int.MinValue and gives a sole top entry
 * int.MaxValue. When several entries tie, it adds up heuristic weights for each tied entry and
 * then sorts the list. Those weights come from letters left in hand, end-of-game detection,
 * front/back extensions looked up in the word lists, bonus squares the move opens or closes, and
 * room left for long plays. The three front-extension maps created in SortSolutions are shared by
 * every tied entry as lookup caches. Weights are written into the entries in place, so Sort and
 * GetIsoWords only make sense after a sorting pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dawg;
using Newtonsoft.Json;

namespace Board
{
    /// <summary>
    /// The only state is the Solutions list. The ICollection members forward to it, and the sorting
    /// methods rewrite each entry's Weight in place before reordering the list.
    /// </summary>
    [Serializable]
    public sealed class SolutionsList : ICollection<WeightedSolution>
    {
        /// <summary>
        /// Tells GetFreeSquareTypesAround which side of a square to scan along its line.
        /// BEFORE_ONLY scans toward lower indices, AFTER_ONLY toward higher ones, and BOTH scans
        /// each side.
        /// </summary>
        private enum RetrieveMode
        {
            BEFORE_ONLY,
            AFTER_ONLY,
            BOTH
        }

        /// <summary>
        /// Classifies a square in a scanned run. CONSTRAINED means it has letters beside it across
        /// the line, so a cross word must fit. FREE means it has no such neighbours. INTERSECTION
        /// is the central square the scan starts from.
        /// </summary>
        private enum FreeSquareType
        {
            CONSTRAINED,
            FREE,
            INTERSECTION
        }

        /// <summary>
        /// The result of the two Legendre opening checks. Each check maps it to a weight at the
        /// end: EASY gives 30, HARD gives 15 or 10, DOUBLE_VERY_HARD gives 10 and NONE gives 0.
        /// </summary>
        private enum LegendreOpenedType
        {
            NONE,
            HARD,
            DOUBLE_VERY_HARD,
            EASY,
        }

        public SolutionsList()
        {
            Solutions = new List<WeightedSolution>();
        }

        /// <summary>
        /// Copies the set into a list in the set's enumeration order; the list then keeps that
        /// order only until entries are added or re-sorted.
        /// </summary>
        public SolutionsList(SortedSet<WeightedSolution> legalMoves)
        {
            Solutions = new List<WeightedSolution>(legalMoves);
        }

        /// <summary>
        /// Stores the given list itself rather than a copy; GetTruncatedList passes a freshly built
        /// list so the two instances never share one.
        /// </summary>
        private SolutionsList(List<WeightedSolution> solutionsList)
        {
            Solutions = solutionsList;
        }

        /// <summary>
        /// Serialized under the "solutions" key; Empty, Count and IsReadOnly are marked JsonIgnore
        /// because they are derived from this list.
        /// </summary>
        [JsonProperty("solutions")]
        public List<WeightedSolution> Solutions { get; set; }

        [JsonIgnore]
        public bool Empty => Count == 0;

        /// <summary>
        ///     returns Pair(top score to reach, number of words which have this score)
        /// </summary>
        public Utils.Pair<int, int> GetWordsToSortScore(int wordLevel = 0)
        {
            // Points are collected with duplicates kept so the number of entries reaching the
            // chosen score can be counted afterwards.
            List<int> scores = Solutions.Select(solution => solution.NewWord.Points).ToList();
            // List.Sort orders the distinct scores ascending, so the highest score sits at the
            // last index.
            List<int> distinctScoredesc = scores.Distinct().ToList();
            distinctScoredesc.Sort();
            // wordLevel counts down from the top score. For distinct scores {10, 20, 30}: level 0
            // gives index 2 (score 30), level 1 gives index 1 (score 20), and level 5 is clamped
            // by Math.Max to index 0 (score 10). On an empty list index 0 does not exist and the
            // indexer throws, so callers test Empty first.
            int desiredLevelIndex = Math.Max(0, distinctScoredesc.Count - 1 - wordLevel);
            int desiredWordLevelScore = distinctScoredesc[desiredLevelIndex];
            // For points [30, 30, 20] at level 0 this returns (30, 2): the score 30 and the two
            // entries holding it.
            int wordsToSortScore = scores.Count(score => score == desiredWordLevelScore);
            return new Utils.Pair<int, int>(desiredWordLevelScore, wordsToSortScore);
        }

        public bool HasIsoTops(int wordLevel = 0)
        {
            // True when at least two entries share the score chosen for wordLevel; it inherits the
            // non-empty precondition of GetWordsToSortScore.
            return GetWordsToSortScore(wordLevel).second > 1;
        }

        public bool Contains(NewWord word)
        {
            // Linear search through IndexOf with ignoreScoreAndPosition false, so the
            // NewWord.Equals overload decides what counts as the same word.
            return !(IndexOf(word, false) == -1);
        }

        public void Add(NewWord newWord)
        {
            // Entries added this way start with weight 0 until a sorting pass overwrites it.
            Add(new WeightedSolution(newWord, 0));
        }

        public IEnumerator<WeightedSolution> GetEnumerator()
        {
            return Solutions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(WeightedSolution weightedSolution)
        {
            Solutions.Add(weightedSolution);
        }

        public void Clear()
        {
            Solutions.Clear();
        }

        /// <summary>
        /// Uses List.Contains, so WeightedSolution's own equality decides a match, unlike
        /// Contains(NewWord) which compares words.
        /// </summary>
        public bool Contains(WeightedSolution solution)
        {
            return Solutions.Contains(solution);
        }

        public void CopyTo(WeightedSolution[] array, int arrayIndex)
        {
            Solutions.CopyTo(array, arrayIndex);
        }

        [JsonIgnore]
        public int Count => Solutions.Count;

        [JsonIgnore]
        public bool IsReadOnly => false;

        public bool Remove(WeightedSolution solution)
        {
            return Solutions.Remove(solution);
        }

        public void Add(NewWord newWord, int weight)
        {
            Add(new WeightedSolution(newWord, weight));
        }


        public void Add(int index, NewWord newWord, int weight)
        {
            // List.Insert throws when index is negative or greater than Count; index equal to
            // Count appends.
            Solutions.Insert(index, new WeightedSolution(newWord, weight));
        }

        /// <summary>
        ///     Returns the wordIndex-th NewWord
        /// </summary>
        public NewWord Get(int index)
        {
            // An index at or past the end returns null instead of throwing; a negative index is
            // not checked here and reaches the list indexer, which throws.
            if (index >= Count) return null;
            return Solutions[index].NewWord;
        }

        /// <summary>
        ///     Returns the wordIndex-th WeightedSolution
        /// </summary>
        public WeightedSolution GetWeightedSolution(int index)
        {
            // Same bounds rule as Get: null past the end, an exception for a negative index.
            if (index >= Count) return null;
            return Solutions[index];
        }

        /**
	 * Returns a truncated list, with the maximum number of words
    */
        public SolutionsList GetTruncatedList(int maxStoredWordsNumber)
        {
            // When the list is already short enough, the same instance is returned, so changes to
            // the result also change this list.
            if (Count <= maxStoredWordsNumber) return this;
            // Otherwise the first maxStoredWordsNumber entries go into a new list. The
            // WeightedSolution objects themselves are shared with this list, and a negative count
            // makes GetRange throw.
            return new SolutionsList(new List<WeightedSolution>(Solutions.GetRange(0, maxStoredWordsNumber)));
        }

        public int IndexOf(NewWord word, bool ignoreScoreAndPosition)
        {
            // Returns the first matching position, so with duplicates only the earliest index is
            // reported.
            for (int i = 0; i < Count; i++)
                if (word.Equals(Get(i), ignoreScoreAndPosition))
                    return i;

            return -1;
        }

        public void Sort()
        {
            // Relies on WeightedSolution's default comparison; weights must be assigned first or
            // the order reflects stale values.
            Solutions.Sort();
        }

        public NewWord RemoveAt(int index)
        {
            // Get returns null for an index past the end, but the RemoveAt that follows then
            // throws, so an out-of-range index never reaches the return.
            NewWord newWord = Get(index);
            Solutions.RemoveAt(index);
            return newWord;
        }

        /// <summary>
        /// Describes a non-fatal outcome of SortSolutions for the interface layer: toast text, two
        /// log parameters and an action on the game UI manager. The internal constructor keeps
        /// subclasses inside this assembly.
        /// </summary>
        public abstract class SortSolutionsResult
        {
            public abstract string Toast { get; }

            public abstract string FirstLogParam { get; }

            public abstract string SecondLogParam { get; }

            public abstract void doAction(Managers.UiManager.GameUiManager boardPage);

            /// <summary>
            /// Get-only virtual property set once by the constructor; subclasses read it, for
            /// example as their toast text.
            /// </summary>
            public virtual string Tag { get; }

            internal SortSolutionsResult(string tag)
            {
                Tag = tag;
            }
        }

        /// <summary>
        /// Returned when a tied top word needs letters the hand does not hold. It keeps the board
        /// and the base hand so both can be logged, and it triggers no UI action.
        /// </summary>
        private class HandLettersProblemError : SortSolutionsResult
        {
            private readonly HandLetters baseHandLetters;
            private readonly Board clonedBoard;

            /// <summary>
            /// The tag string is passed to the base constructor and also serves as the toast text
            /// through the Toast override.
            /// </summary>
            internal HandLettersProblemError(Board clonedBoard, HandLetters baseHandLetters) : base(
                "getStillHandLetters problem")
            {
                this.clonedBoard = clonedBoard;
                this.baseHandLetters = baseHandLetters;
            }

            public override string Toast => Tag;

            /// <summary>
            /// Only the board reference is stored, so the debug string reflects the board's state
            /// at the moment this property is read.
            /// </summary>
            public override string FirstLogParam => clonedBoard.ToDebugString();

            public override string SecondLogParam => baseHandLetters.ToString();

            /// <summary>
            /// Empty on purpose in the sense that this outcome only reports through Toast and the
            /// log parameters.
            /// </summary>
            public override void doAction(Managers.UiManager.GameUiManager ignored)
            {
            }
        }

        /// <summary>
        /// Weights and sorts the list in place. It returns null, or a HandLettersProblemError if
        /// any tied top word could not be built from baseHandLetters. Scoring still finishes in
        /// that case, using a copy of the full hand for that word. wordLevel picks which distinct
        /// score counts as the top, and inverseReliquateWeight flips the sign of the
        /// leftover-letter weights.
        /// </summary>
        public SortSolutionsResult SortSolutions(bool canOptimizeFirstRoundPlaces,
            LettersPullMode lettersPullMode, bool isJokerGame,
            Board board, HandLetters baseHandLetters, List<char> lettersPull,
            int odsNum, Utils.VocLevel baseVocLevel, Utils.VocLevel roundVocLevel,
            int wordLevel = 0, bool inverseReliquateWeight = false)
        {
            // Set whenever GetStillHandLetters fails; each failure creates a new error object, so
            // the last one is returned. Once it is non-null, the end-of-game test below is skipped
            // for every later tied word.
            SortSolutionsResult result = null;

            // Nothing is weighted on an empty list, which also keeps GetWordsToSortScore from
            // indexing an empty score list.
            if (!Empty)
            {
                Utils.Pair<int, int> pair = GetWordsToSortScore(wordLevel);
                int topScore = pair.first;
                int topScoreWordsNumber = pair.second;


                // True only in a non-joker game with several tied tops and a joker in hand, when
                // some tied word places no joker from the hand. DoesSomeIsoTopKeepsJoker checks
                // this case. While it is true, the end-of-game test is skipped for words that
                // leave no joker.
                bool mustRemoveJokerWeight = !isJokerGame && topScoreWordsNumber > 1 && baseHandLetters.ContainsJoker() &&
                                             DoesSomeIsoTopKeepsJoker(topScore, board);

                // Gathers every non-joker letter that any tied top word places on a free square;
                // ComputeReliquateWeight penalises keeping such letters.
                ISet<char> canBeUsedLetters = GetLettersWhichCanBeUsed(board, topScore);

                // Three caches from a word to its candidate extended words, for 1-, 2- and
                // 3-letter front extensions. They are separate because the same key word maps to
                // different candidate sets per length. Every tied solution in this call shares
                // them, and back-extension lookups are not cached.
                Dictionary<string, IEnumerable<string>> front1LengthExtensionsMap = new Dictionary<string, IEnumerable<string>>();
                Dictionary<string, IEnumerable<string>> front2LengthExtensionsMap = new Dictionary<string, IEnumerable<string>>();
                Dictionary<string, IEnumerable<string>> front3LengthExtensionsMap = new Dictionary<string, IEnumerable<string>>();


                for (int i = 0; i < Count; i++)
                {
                    WeightedSolution solution = GetWeightedSolution(i);
                    // GetWeightedSolution returns null only past the end, which the loop bound
                    // already excludes.
                    Tools.AssertTool.AssertNotNull(solution);
                    // Only entries at the chosen score get weighted here; all others fall through
                    // to int.MinValue.
                    if (solution.NewWord.Points == topScore)
                    {
                        // A sole top entry needs no heuristics: int.MaxValue puts it ahead of
                        // everything.
                        if (topScoreWordsNumber == 1)
                        {
                            solution.Weight = int.MaxValue;
                        }
                        else
                        {
                            // The hand minus the letters this word places on free squares, with
                            // jokers counted as ' '. It is null when the hand lacks one of them.
                            HandLetters stillHandLetters = GetStillHandLetters(solution.NewWord, baseHandLetters, board);
                            if (stillHandLetters == null)
                            {
                                // Falls back to the full hand so the remaining heuristics can
                                // still run, and records the problem for the caller.
                                stillHandLetters = new HandLetters(baseHandLetters);
                                result = new HandLettersProblemError(board, baseHandLetters);
                            }

                            bool isAfterWordEnd = false;
                            int solutionWeight = 0;

                            // && binds tighter than ||, so this reads: not a joker game, OR no
                            // joker in hand, OR (the word uses as many jokers as the hand holds
                            // AND none of its joker letters is in the pull). Only then are the
                            // kept-joker bonus and the end-of-game test applied.
                            if ((!isJokerGame || !baseHandLetters.ContainsJoker()
                                              || solution.NewWord.JokerIndices.Count == baseHandLetters.JokersNumber
                                              && !CanSomeJokerBeReplaced(solution.NewWord, lettersPull)))
                            {
                                // A ' ' left in the hand means a joker is kept. It adds 100000, or
                                // subtracts it when inverseReliquateWeight is set, which outweighs
                                // the other heuristics added later.
                                if (stillHandLetters.GetNumberOf(' ') > 0)
                                {
                                    solutionWeight += (inverseReliquateWeight ? -1 : 1) * 100000;
                                }
                                else if (!mustRemoveJokerWeight && result == null)
                                {
                                    // If this play leaves the game at its end, the word gets
                                    // int.MaxValue directly and the extension heuristics below are
                                    // skipped, so nothing is added to that maximum.
                                    isAfterWordEnd = LettersHelper.IsTheEndOfGame(lettersPullMode, lettersPull, stillHandLetters, solution.NewWord, isJokerGame);
                                    if (isAfterWordEnd)
                                    {
                                        solutionWeight = int.MaxValue;
                                    }
                                }
                            }

                            if (!isAfterWordEnd)
                            {
                                // Extension depth shrinks as ties grow: more than 500 ties analyse
                                // 1 letter, 201 to 500 analyse 2, and up to 200 analyse 3. With
                                // 300 ties the depth is 2.
                                int maxAnalysedExtensionLettersNumber =
                                    topScoreWordsNumber > 500 ? 1 :
                                    topScoreWordsNumber > 200 ? 2 : 3;

                                // The front-extension caches passed here are filled by the first
                                // tied word that needs a key and reused by the rest.
                                solutionWeight += ComputeIsoTopValue(topScoreWordsNumber, isJokerGame, solution.NewWord,
                                    lettersPull, board, stillHandLetters, canBeUsedLetters,
                                    maxAnalysedExtensionLettersNumber, front1LengthExtensionsMap, front2LengthExtensionsMap,
                                    front3LengthExtensionsMap, odsNum, baseVocLevel, inverseReliquateWeight);
                            }

                            // Written into the entry object itself, so the weight is visible to
                            // anyone holding the same WeightedSolution.
                            solution.Weight = solutionWeight;
                        }
                    }
                    else
                    {
                        // int.MinValue marks entries below the chosen score; GetIsoWords filters
                        // on this exact value.
                        solution.Weight = int.MinValue;
                    }
                }

                // Sorting must follow the weighting pass, since it reads the weights just
                // assigned.
                Sort();

                // Non-short-circuit & on two bools; both sides are evaluated and the result equals
                // &&.
                if (board.FirstRound & canOptimizeFirstRoundPlaces)
                {
                    // Drops duplicate placements of the same word among the leading top-score
                    // entries.
                    RemoveNonOptimizedPlaces(topScoreWordsNumber, topScore);
                }
            }

            return result;
        }

        public void SortSolutionsWithoutOptimization()
        {
            // Same emptiness guard as SortSolutions, needed because GetWordsToSortScore indexes
            // the score list.
            if (!Empty)
            {
                // Always uses level 0, the highest score, with no heuristics.
                int topScore = GetWordsToSortScore().first;

                for (int i = 0; i < Count; i++)
                {
                    WeightedSolution solution = GetWeightedSolution(i);
                    Tools.AssertTool.AssertNotNull(solution);
                    // Every top entry gets int.MaxValue and every other gets int.MinValue, so ties
                    // keep only the order Sort gives equal weights.
                    solution.Weight = solution.NewWord.Points == topScore ? int.MaxValue : int.MinValue;
                }

                Sort();
            }
        }

        private bool CanSomeJokerBeReplaced(NewWord word, ICollection<char> lettersPull)
        {
            // True when any letter a joker stands for in this word is also in the pull.
            return word.JokerReplacementLetters.Any(lettersPull.Contains);
        }

        public override string ToString()
        {
            string stringResult = "";

            // One debug line per entry, each ending in a newline; an empty list yields "".
            foreach (WeightedSolution solution in this)
                stringResult += solution.NewWord.ToDebugString() + "\n";

            return stringResult;
        }

        private void HandleBoardJokers(Board board, DrivenGame.DrivenGameWord drivenSelectedWord)
        {
            // Walks a separate SquareMove built from the word's start square, so each step moves
            // along the word's squares.
            SquareMove squareMove = new SquareMove(drivenSelectedWord.StartingSquare);
            string newWord = drivenSelectedWord.GetWord(false);
            for (int charIndex = 0; charIndex < newWord.Length; charIndex++)
            {
                // Occupied squares already holding a board joker get their character index added
                // to JokerIndices, once only. The driven word is changed in place.
                if (!board.IsFree(squareMove) && board.IsJoker(squareMove) &&
                    !drivenSelectedWord.JokerIndices.Contains(charIndex))
                    drivenSelectedWord.JokerIndices.Add(charIndex);
                squareMove.GoNext();
            }

            // Keeps JokerIndices ascending after additions, which matters where indices are
            // compared with SequenceEqual.
            drivenSelectedWord.JokerIndices.Sort();
        }

        private void RemoveNonOptimizedPlaces(int isoTopsNumber, int bestScore)
        {
            // With 50 or more tied tops the list is left as sorted, with no duplicate removal.
            if (isoTopsNumber >= 50)
                return;

            // Holds the first entry seen for each word-and-joker combination.
            List<WeightedSolution> optimizedSolutions = new List<WeightedSolution>();

            for (int i = 0; i < Count; i++)
            {
                WeightedSolution solution = Solutions[i];
                // Stops at the first entry whose points differ from bestScore, so only the leading
                // run of top-score entries is examined.
                if (solution.NewWord.Points != bestScore)
                    break;
                // A later entry with the same word string and joker indices is the same word at
                // another place, so it is removed. The earlier one in sort order is kept.
                if (ContainsWordAndJokers(optimizedSolutions, solution))
                {
                    Solutions.RemoveAt(i);
                    // Steps back after removal so the entry that shifted into position i is not
                    // skipped.
                    i--;
                }
                else
                {
                    optimizedSolutions.Add(solution);
                }
            }
        }

        private bool ContainsWordAndJokers(List<WeightedSolution> solutions, WeightedSolution solution)
        {
            // Linear scan over the kept entries; with fewer than 50 ties the nested loop stays
            // small.
            foreach (WeightedSolution checkedSolution in solutions)
            {
                NewWord checkedWord = checkedSolution.NewWord;
                NewWord word = solution.NewWord;

                // SequenceEqual is order-sensitive, so [1, 3] and [3, 1] count as different joker
                // layouts.
                if (checkedWord.Word.Equals(word.Word) &&
                    checkedWord.JokerIndices.SequenceEqual(word.JokerIndices))
                    return true;
            }

            return false;
        }

        private ISet<char> GetLettersWhichCanBeUsed(Board board, int topScore)
        {
            // A set, so each letter is recorded once however many tied words place it.
            ISet<char> result = new HashSet<char>();

            for (int i = 0; i < Count; i++)
            {
                WeightedSolution solution = GetWeightedSolution(i);
                Tools.AssertTool.AssertNotNull(solution);
                if (solution.NewWord.Points == topScore)
                {
                    NewWord newWord = solution.NewWord;
                    string word = newWord.Word;
                    SquareMove squareMove = new SquareMove(newWord.StartingSquare);
                    for (int charIndex = 0; charIndex < word.Length; charIndex++)
                    {
                        // Free squares of the word are the ones this move fills, since the board
                        // does not yet hold the new word. Letters at joker indices are skipped
                        // because a joker, not that letter, is played.
                        if (board.IsFree(squareMove) && !newWord.JokerIndices.Contains(charIndex))
                            result.Add(word[charIndex]);
                        squareMove.GoNext();
                    }
                }
            }

            return result;
        }

        private bool DoesSomeIsoTopKeepsJoker(int topScore, Board board)
        {
            // Returns true at the first top-score word that places no joker from the hand. Returns
            // false when every top word places at least one.
            for (int i = 0; i < Count; i++)
            {
                WeightedSolution solution = GetWeightedSolution(i);
                Tools.AssertTool.AssertNotNull(solution);
                if (solution.NewWord.Points == topScore)
                {
                    NewWord newWord = solution.NewWord;
                    // A word without jokers plays no joker, so it keeps the hand's joker.
                    if (newWord.JokerIndices.Count == 0)
                        return true;

                    // Becomes true if any of the word's jokers sits on a free square, meaning the
                    // hand's joker is played.
                    bool canJokerBeRemoved = false;
                    foreach (int jokerIndex in newWord.JokerIndices)
                    {
                        SquareMove squareMove = new SquareMove(newWord.StartingSquare, jokerIndex);
                        if (board.IsFree(squareMove))
                        {
                            canJokerBeRemoved = true;
                            break;
                        }
                    }

                    // All of this word's jokers lie on occupied squares, so its joker letters come
                    // from the board and the hand keeps its joker.
                    if (!canJokerBeRemoved)
                        return true;
                }
            }

            return false;
        }

        private static int ComputeIsoTopValue(int isoTopsNumber, bool isJokerGame, NewWord newWord,
            List<char> lettersPull, Board board, HandLetters stillHandLetters, ISet<char> canBeUsedLetters,
            int maxAnalysedExtensionLettersNumber, IDictionary<string, IEnumerable<string>> frontExtensionsMap, Dictionary<string, IEnumerable<string>> front2LengthExtensionsMap,
            Dictionary<string, IEnumerable<string>> front3LengthExtensionsMap, int odsNum, Utils.VocLevel vocLevel,
            bool inverseReliquateWeight)
        {
            // Four maps from a single letter to its repetition count: front or back, and pull plus
            // hand or hand only. They are filled once and shared by the extension and
            // scrabble-place weights.
            Dictionary<string, int> front1LengthAllLettersExtensions = new Dictionary<string, int>();
            Dictionary<string, int> front1LengthStillLettersExtensions = new Dictionary<string, int>();
            Dictionary<string, int> back1LengthAllLettersExtensions = new Dictionary<string, int>();
            Dictionary<string, int> back1LengthStillLettersExtensions = new Dictionary<string, int>();

            // SortSolutions passes 1, 2 or 3 here, so from that caller the 1-letter maps are
            // always filled.
            if (maxAnalysedExtensionLettersNumber > 0)
            {
                // Front lookups read and fill the shared front map; the back lookup passes null
                // and queries the word list every time.
                Fill1LengthExtensions(true, newWord.Word, lettersPull, stillHandLetters, true,
                    front1LengthAllLettersExtensions, front1LengthStillLettersExtensions, frontExtensionsMap,
                    odsNum, vocLevel);

                Fill1LengthExtensions(false, newWord.Word, lettersPull, stillHandLetters, true,
                    back1LengthAllLettersExtensions, back1LengthStillLettersExtensions, null,
                    odsNum, vocLevel);
            }

            int extensionsMultiLettersWeight;
            // The first round uses fixed positional rules; later rounds weigh extensions against
            // nearby bonus squares.
            if (board.FirstRound)
            {
                extensionsMultiLettersWeight = ComputeFirstRoundWeight(newWord,
                    front1LengthAllLettersExtensions, front1LengthStillLettersExtensions,
                    back1LengthAllLettersExtensions, back1LengthStillLettersExtensions,
                    front2LengthExtensionsMap, front3LengthExtensionsMap,
                    lettersPull, stillHandLetters, isJokerGame,
                    maxAnalysedExtensionLettersNumber, odsNum, vocLevel);
            }
            else
            {
                extensionsMultiLettersWeight = ComputeNotFirstRoundWeight(board, newWord,
                    front1LengthAllLettersExtensions, front1LengthStillLettersExtensions,
                    back1LengthAllLettersExtensions, back1LengthStillLettersExtensions,
                    front2LengthExtensionsMap, front3LengthExtensionsMap,
                    lettersPull, stillHandLetters, isJokerGame,
                    maxAnalysedExtensionLettersNumber, odsNum, vocLevel);
            }

            int lettersAroundWeight = 0, newPlacesForScrabbleWeight = 0;
            // Letters-around and scrabble-place weights are skipped only in the first round with
            // more than 200 ties.
            if (!board.FirstRound || isoTopsNumber <= 200)
            {
                lettersAroundWeight = ComputeLettersAround(board, newWord, lettersPull, stillHandLetters, odsNum, vocLevel);

                // Requires at least 7 letters between pull and hand; for example, 3 in the pull
                // plus 4 in hand reaches 7 and enables the check.
                if (lettersPull.Count + stillHandLetters.LettersNumber >= 7)
                {
                    newPlacesForScrabbleWeight = ComputeNewPlacesForScrabbleWeight(board, newWord,
                        front1LengthAllLettersExtensions.Count > 0,
                        back1LengthAllLettersExtensions.Count > 0,
                        lettersPull, stillHandLetters, odsNum, vocLevel);
                }
            }

            // Always computed, even when the positional parts are skipped.
            int reliquateWeight = ComputeReliquateWeight(board, newWord, stillHandLetters, canBeUsedLetters, inverseReliquateWeight);

            return extensionsMultiLettersWeight +
                   lettersAroundWeight +
                   newPlacesForScrabbleWeight +
                   reliquateWeight;
        }

        private static int ComputeReliquateWeight(Board board, NewWord newWord, HandLetters stillHandLetters,
            ISet<char> canBeUsedLetters, bool inverseReliquateWeight)
        {
            // Sums penalties only, so the total is zero or negative, and positive after the sign
            // flip.
            int result = 0;

            // LettersTable holds nullable slots; null slots are empty and skipped.
            foreach (char? c in stillHandLetters.LettersTable)
            {
                if (c != null)
                {
                    char letter = c.Value;

                    result += GetStillLetterWeCouldUseWeight(canBeUsedLetters, letter);
                }
            }

            // A per-letter penalty for repeated letters left in hand.
            result += GetStillDoubledLettersWeight(stillHandLetters);

            // A penalty for keeping Q or W without a U after playing a U.
            result += GetULetterStuffWeight(board, newWord, stillHandLetters);

            // inverseReliquateWeight turns the penalties into a bonus with the same magnitudes.
            return (inverseReliquateWeight ? -1 : 1) * result;
        }

        private static int GetULetterStuffWeight(Board board, NewWord newWord, HandLetters stillHandLetters)
        {
            // Applies only when the remaining hand has Q or W and no U.
            if ((stillHandLetters.Contains('Q') || stillHandLetters.Contains('W')) && !stillHandLetters.Contains('U'))
            {
                // Only the first 'U' in the word is checked. For "UNU" with the first U on an
                // occupied square, the result is 0 even if the second U is placed from the hand.
                int uLetterIndex = newWord.Word.IndexOf('U');

                // A U at a joker index is not a real U from the hand, so it does not count.
                if (uLetterIndex > -1 && !newWord.JokerIndices.Contains(uLetterIndex))
                {
                    SquareMove squareMove = new SquareMove(newWord.StartingSquare, uLetterIndex);
                    // A free square means this move places that U from the hand, giving away the
                    // letter that would pair with Q or W.
                    if (board.IsFree(squareMove))
                    {
                        return -100;
                    }
                }
            }
            
            return 0;
        }

        private static int GetStillDoubledLettersWeight(HandLetters stillHandLetters)
        {
            // Tracks letters already scored so each distinct letter is penalised once, not once
            // per copy.
            ISet<char> letters = new HashSet<char>();
            int result = 0;

            foreach(char? c in stillHandLetters.LettersTable)
            {
                if (c != null && !letters.Contains(c.Value))
                {
                    // Counts every copy of the letter in the remaining hand, including the current
                    // one.
                    int letterRepetition = stillHandLetters.GetNumberOf(c);

                    // Three or more copies cost 60. Exactly two cost 30 unless the letter is N, L,
                    // S or E. For a hand E,E,T,T,T the pair of E costs 0 and the three Ts cost 60,
                    // total -60.
                    if (letterRepetition > 2)
                    {
                        result -= 60;
                    }
                    else if (letterRepetition > 1)
                    {
                        // A ' ' slot, as GetNumberOf(' ') treats jokers, falls into default like
                        // any other letter.
                        switch (c)
                        {
                            case 'N':
                            case 'L':
                            case 'S':
                            case 'E':
                                break;

                            default:
                                result -= 30;
                                break;
                        }
                    }

                    letters.Add(c.Value);
                }
            }

            return result;
        }

        private static int GetStillLetterWeCouldUseWeight(ISet<char> canBeUsedLetters, char letter)
        {
            // Penalises keeping a letter only when some tied word could have played it. Otherwise
            // the letter costs nothing.
            if (canBeUsedLetters.Contains(letter))
            {
                // Q costs most at -600 and W -500. J and K cost -100, X/Y/Z -50, F/H/V -25 and
                // B/C/D/G/M/P -15. A, E, I, L, N, O, R, S, T and U cost 0.
                switch (letter)
                {
                    case 'Q':
                        return -600;
                    case 'W':
                        return -500;
                    case 'J':
                    case 'K':
                        return -100;
                    case 'X':
                    case 'Y':
                    case 'Z':
                        return -50;
                    case 'F':
                    case 'H':
                    case 'V':
                        return -25;
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'G':
                    case 'M':
                    case 'P':
                        return -15;
                    case 'A':
                    case 'E':
                    case 'I':
                    case 'L':
                    case 'N':
                    case 'O':
                    case 'R':
                    case 'S':
                    case 'T':
                    case 'U':
                        return 0;
                    // Reached by any character outside the listed letters; the assertion flags it
                    // and the weight is 0.
                    default:
                        Tools.AssertTool.ShouldNotBeCalled();
                        return 0;
                }
            }

            return 0;
        }

        private static HandLetters GetStillHandLetters(NewWord word, HandLetters baseHandLetters, Board board)
        {
            // Works on a copy so baseHandLetters stays unchanged for the other tied words.
            HandLetters stillHandLetters = new HandLetters(baseHandLetters);

            SquareMove analyzedSquare = new SquareMove(word.StartingSquare);
            int index = 0;
            // do/while runs at least once, so the word must have a first character.
            do
            {
                if (board.IsFree(analyzedSquare))
                {
                    // A character at a joker index consumes a ' ' joker from the hand, not that
                    // letter.
                    char? handLetter = word.JokerIndices.Contains(index) ? ' ' : word.Word[index];
                    // Returns null as soon as a needed letter or joker is missing. Letters already
                    // removed from the copy do not matter because the copy is discarded.
                    if (!stillHandLetters.Contains(handLetter))
                        return null;
                    stillHandLetters.Remove(handLetter);
                }

                index++;
                analyzedSquare.GoNext();
            } while (analyzedSquare.IsValid && index < word.Word.Length);

            // The walk ends at the board edge or the word's end; the assertion checks that the
            // whole word was walked.
            Tools.AssertTool.AssertIsTrue(index == word.Word.Length);

            return stillHandLetters;
        }

        /// Extensions progress on the first move :
        ///  - front letters 
        ///  - the joined letters builded word
        ///  - the back letters
        ///
        ///     We need to alone front and back 1-length extensions
        ///     A lot of 1-length extensions is good :
        ///     	- more chances to play a 2-letters word and win a lot
        ///     	- good position for the 3-letters front extension
        ///     	   (the secondary word X which was on the front extension will be OCCULTED=KILLED by a 2-letters word on the X's 1st letter, so X will be playable again by the adversary)
        ///
        ///     	
        ///     	X    3    a
        ///     	Y    1    a+k
        ///     	Z    2    a+k
        ///     
        ///     	==> Z is better than X
        ///     	==> XX is better than X
        ///     	
        ///     for a front 2-length extension or a front 3-length extension :
        ///     	- good to maximize : skilled player could use it (1/7 chance to play a secondary well after)
        ///     	- good for value between the value of a 1-length extension and 10 (only player lesser skilled in grammar could use this tactic)
        ///         (the point is to be AFTER THE WORD END)
        private static int ComputeFirstRoundWeight(NewWord newWord, Dictionary<string, int> front1LengthAllLettersExtensions,
            Dictionary<string, int> front1LengthStillLettersExtensions,
            Dictionary<string, int> back1LengthAllLettersExtensions, Dictionary<string, int> back1LengthStillLettersExtensions,
            IDictionary<string, IEnumerable<string>> front2LengthExtensionsMap, IDictionary<string, IEnumerable<string>> front3LengthExtensionsMap,
            List<char> lettersPull, HandLetters stillHandLetters, bool isJokerGame, int maxAnalysedExtensionLettersNumber,
            int odsNum, Utils.VocLevel vocLevel)
        {
            // startIndex is the first letter's position in its row or column and endIndex the last
            // letter's. The switch and the back-extension guards below compare them with fixed
            // positions 0 to 14.
            string word = newWord.Word;
            int startIndex = newWord.StartIndexInRowOrCol;
            int endIndex = newWord.LastIndexInRowOrCol;
            // In joker games this starts from GetJokerWordWeight: a replacement letter missing
            // from the pull gives -100000, otherwise -10 times the points of the last replacement
            // letter.
            int weight = isJokerGame ? GetJokerWordWeight(newWord, lettersPull) : 0;

            // Two-letter front extensions need at least two squares before the word (startIndex
            // greater than 1) and depth 2 or more. GetXLengthExtensions pools pull and hand
            // letters.
            Dictionary<string, int> front2LengthStillLettersExtensions = startIndex > 1 && maxAnalysedExtensionLettersNumber > 1 ?
                GetXLengthExtensions(word, 2, lettersPull, stillHandLetters, true, front2LengthExtensionsMap, odsNum, vocLevel) :
                new Dictionary<string, int>();

            // Three-letter front extensions need startIndex greater than 2 and depth 3.
            Dictionary<string, int> front3LengthAllLettersExtensions = startIndex > 2 && maxAnalysedExtensionLettersNumber > 2 ?
                GetXLengthExtensions(word, 3, lettersPull, stillHandLetters, true, front3LengthExtensionsMap, odsNum, vocLevel) :
                new Dictionary<string, int>();

            // Back extensions ignore the depth limit and check only room: endIndex below 13 leaves
            // squares 13 and 14 free in a line whose last index is 14. endIndex below 12 leaves
            // three squares for the next map.
            Dictionary<string, int> back2LengthAllLettersExtensions = endIndex < 13 ?
                GetXLengthExtensions(word, 2, lettersPull, stillHandLetters, false, null, odsNum, vocLevel) :
                new Dictionary<string, int>();

            Dictionary<string, int> back3LengthAllLettersExtensions = endIndex < 12 ?
                GetXLengthExtensions(word, 3, lettersPull, stillHandLetters, false, null, odsNum, vocLevel) :
                new Dictionary<string, int>();

            // Number is the sum of repetitions per letter; variety is the number of distinct
            // letters.
            int front1LengthAllLettersExtensionsCount =
                GetExtensionsNumber(front1LengthAllLettersExtensions);
            int front1LengthStillLettersExtensionsCount =
                GetExtensionsNumber(front1LengthStillLettersExtensions);
            int front1LengthAllLettersExtensionsDifferentLettersCount =
                GetExtensionsVariety(front1LengthAllLettersExtensions);
            int front1LengthStillLettersExtensionsDifferentLettersCount =
                GetExtensionsVariety(front1LengthStillLettersExtensions);

            int back1LengthAllLettersExtensionsCount =
                GetExtensionsNumber(back1LengthAllLettersExtensions);
            int back1LengthStillLettersExtensionsCount =
                GetExtensionsNumber(back1LengthStillLettersExtensions);
            int back1LengthAllLettersExtensionsDifferentLettersCount =
                GetExtensionsVariety(back1LengthAllLettersExtensions);
            int back1LengthStillLettersExtensionsDifferentLettersCount =
                GetExtensionsVariety(back1LengthStillLettersExtensions);

            // The 2- and 3-letter maps store 1 per extension string, so Count is the number of
            // distinct extensions.
            int front2LengthStillLettersExtensionsCount = front2LengthStillLettersExtensions.Count;
            int front3LengthAllLettersExtensionsCount =
                front3LengthAllLettersExtensions.Count;
            int back2LengthAllLettersExtensionsCount = back2LengthAllLettersExtensions.Count;
            int back3LengthAllLettersExtensionsCount = back3LengthAllLettersExtensions.Count;

            // Position bonuses by the first letter's index; startIndex above 7 adds nothing here.
            switch (startIndex)
            {
                // A word at the line's start gets -150 if any 1-letter front extension exists.
                case 0:
                    if (front1LengthAllLettersExtensionsCount > 0)
                    {
                        weight -= 150;
                    }

                    break;
                case 1:
                    if (front1LengthAllLettersExtensionsCount > 0)
                    {
                        // For 3 extensions over 2 distinct letters: (70 + 30 × 3 × 2) × 0.5 = 125,
                        // truncated by the int cast.
                        weight += (int)((70 +
                                   30 *
                                   front1LengthAllLettersExtensionsCount *
                                   front1LengthAllLettersExtensionsDifferentLettersCount) * 0.5);
                    }
                    else
                    {
                        // At index 1 with no front extension the square before stays unusable,
                        // which costs 150.
                        weight -= 150;
                    }

                    break;
                // Index 2 adds 100, plus 35 for each distinct two-letter front extension, plus 50
                // for a 7-letter word.
                case 2:
                    weight += 100;
                    weight += 35 * front2LengthStillLettersExtensionsCount;

                    if (newWord.Word.Length == 7)
                        weight += 50;

                    break;
                // Index 3 adds 90, plus 10 for each distinct three-letter front extension, plus 50
                // for a 4-letter word.
                case 3:
                    weight += 90;
                    weight += 10 * front3LengthAllLettersExtensionsCount;

                    if (newWord.Word.Length == 4)
                        weight += 50;

                    break;
                case 4:
                    weight += 70;
                    break;
                // Index 5: +50 unless the word has 3 letters. A 3-letter word with Q first or X
                // second gains 100; a 7-letter word loses 50.
                case 5:
                    if (newWord.Word.Length != 3)
                        weight += 50;

                    switch (newWord.Word.Length)
                    {
                        case 3:
                            // Uses ||, so either condition alone is enough.
                            if (newWord.Word[0] == 'Q' || newWord.Word[1] == 'X')
                                weight += 100;
                            break;
                        case 7:
                            weight -= 50;
                            break;
                    }

                    break;
                // Index 6: +30 for lengths other than 2 and 3, then length-specific adjustments.
                case 6:
                    if (newWord.Word.Length != 2 && newWord.Word.Length != 3)
                        weight += 30;

                    switch (newWord.Word.Length)
                    {
                        case 2:
                            // A 2-letter word gains 50 when its first letter is worth more points
                            // than its second; index 7 below rewards the reverse.
                            if (Points.GetLetterPoints(newWord.Word[0]) > Points.GetLetterPoints(newWord.Word[1]))
                                weight += 50;
                            break;
                        case 3:
                            // The opposite test from index 5: +100 only when Q is not first and X
                            // is not second.
                            if (newWord.Word[0] != 'Q' && newWord.Word[1] != 'X')
                                weight += 100;
                            break;
                        case 7:
                            weight -= 150;
                            break;
                    }

                    break;
                case 7:
                    // Any word starting at index 7 loses 700 unless it has 2 letters.
                    if (newWord.Word.Length != 2)
                        weight -= 700;

                    switch (newWord.Word.Length)
                    {
                        case 2:
                            if (Points.GetLetterPoints(newWord.Word[0]) < Points.GetLetterPoints(newWord.Word[1]))
                                weight += 50;
                            break;
                        case 7:
                            // A 7-letter word at index 7 regains 15 per 1-letter back-extension
                            // repetition.
                            weight += 15 * back1LengthAllLettersExtensionsCount;
                            break;
                    }

                    break;
            }

            // Hand-only extensions weigh more than pooled ones, and the pooled count is capped at
            // 4. Front: hand count 2 with variety 2 gives 40 × 2 × 2 = 160; pooled count 5 with
            // variety 3 gives 20 × 4 × 3 = 240.
            weight += 40 * front1LengthStillLettersExtensionsCount *
                      front1LengthStillLettersExtensionsDifferentLettersCount
                      + 20 * Math.Min(4, front1LengthAllLettersExtensionsCount) *
                      front1LengthAllLettersExtensionsDifferentLettersCount;


            // Back extensions use 50 and 25 instead of 40 and 20, with the same cap of 4.
            weight += 50 * back1LengthStillLettersExtensionsCount *
                      back1LengthStillLettersExtensionsDifferentLettersCount
                      + 25 * Math.Min(4, back1LengthAllLettersExtensionsCount) *
                      back1LengthAllLettersExtensionsDifferentLettersCount;

            // +40 only when at least one front and at least one back extension of any length
            // exist.
            if (front1LengthAllLettersExtensionsCount > 0 || front2LengthStillLettersExtensionsCount > 0 ||
                front3LengthAllLettersExtensionsCount > 0)
                if (back1LengthAllLettersExtensionsCount > 0 || back2LengthAllLettersExtensionsCount > 0 ||
                    back3LengthAllLettersExtensionsCount > 0)
                    weight += 40;

            return weight;
        }

        /// <summary>
        /// For 1-letter maps the values are repetitions, so this totals letter copies. For 2- and
        /// 3-letter maps every value is 1, so it equals the number of extensions.
        /// </summary>
        private static int GetExtensionsNumber(Dictionary<string, int> lettersExtensions)
        {
            int result = 0;
            foreach (int repetition in lettersExtensions.Values)
                result += repetition;
            return result;
        }

        private static int GetExtensionsVariety(Dictionary<string, int> lettersExtensions)
        {
            // The number of distinct extension keys.
            return lettersExtensions.Keys.Count;
        }

        /// Weight for 1-length extensions :
        ///  - front extension
        ///  - back extension
        /// Weight for X-length (X in 2, 3) extensions :
        ///  - front extension
        ///  - back extension
        private static int ComputeNotFirstRoundWeight(Board board, NewWord newWord, Dictionary<string, int> front1LengthAllExtensions,
            Dictionary<string, int> front1LengthStillExtensions,
            Dictionary<string, int> back1LengthAllExtensions, Dictionary<string, int> back1LengthStillExtensions,
            Dictionary<string, IEnumerable<string>> front2LengthExtensions, Dictionary<string, IEnumerable<string>> front3LengthExtensions,
            List<char> lettersPull, HandLetters stillHandLetters,
            bool isJokerGame, int maxAnalysedExtensionLettersNumber, int odsNum, Utils.VocLevel vocLevel)
        {
            // Same joker starting weight as the first-round branch.
            int weight = isJokerGame ? GetJokerWordWeight(newWord, lettersPull) : 0;

            // Front extensions can use the cached 2- and 3-letter maps.
            int frontExtensionsScore = ComputeExtensionsWeight(board, true, front1LengthAllExtensions,
                front1LengthStillExtensions, front2LengthExtensions, front3LengthExtensions, newWord, lettersPull, stillHandLetters,
                maxAnalysedExtensionLettersNumber, odsNum, vocLevel);

            // Back extensions pass null caches; GetXLengthExtensions only reads the cache for
            // front lookups.
            int backExtensionsScore = ComputeExtensionsWeight(board, false, back1LengthAllExtensions,
                back1LengthStillExtensions, null, null, newWord, lettersPull, stillHandLetters,
                maxAnalysedExtensionLettersNumber, odsNum, vocLevel);

            // Board-opening weights use only the pooled 1-letter counts and varieties.
            int boardOpeningPositionWeight = ComputeBoardOpeningPosition(board, newWord, GetExtensionsNumber(front1LengthAllExtensions),
                GetExtensionsVariety(front1LengthAllExtensions),
                GetExtensionsNumber(back1LengthAllExtensions),
                GetExtensionsVariety(back1LengthAllExtensions));

            return weight +
                   frontExtensionsScore +
                   backExtensionsScore +
                   boardOpeningPositionWeight;
        }

        /// <summary>
        /// Walks outward from the square next to the word, one extension length at a time, up to
        /// maxAnalysedExtensionLettersNumber. It stops at the board edge or when the square beyond
        /// the extension is occupied. Bonuses met along the way accumulate in a set that shapes
        /// each length's word weight.
        /// </summary>
        private static int ComputeExtensionsWeight(Board board, bool isFrontExtension, Dictionary<string, int> _1LengthAllLettersExtensions,
            Dictionary<string, int> _1LengthStillLettersExtensions,
            Dictionary<string, IEnumerable<string>> _2LengthExtensions, Dictionary<string, IEnumerable<string>> _3LengthExtensions,
            NewWord newWord, List<char> lettersPull, HandLetters stillHandLetters, int maxAnalysedExtensionLettersNumber,
            int odsNum, Utils.VocLevel vocLevel)
        {
            int weight = 0;

            // The square just before the first letter for front extensions, or just after the last
            // letter for back extensions.
            SquareMove squareMove = isFrontExtension ? newWord.StartingSquare.PreviousSquare : newWord.LastSquare.GoNext();

            // Keeps every bonus met so far, so a longer extension is weighted by all bonus squares
            // it covers.
            ISet<Points.BoardCaseBonus> boardCaseBonuses = new HashSet<Points.BoardCaseBonus>();
            for (int extensionLettersNumber = 1; extensionLettersNumber <= maxAnalysedExtensionLettersNumber && squareMove.IsValid
                                                                                                             ; extensionLettersNumber++)
            {
                SquareMove extensionAugmentedLengthSquareMove = isFrontExtension ? squareMove.PreviousSquare : squareMove.NextSquare;
                // An occupied square beyond this length would join another word, so longer
                // extensions are not analysed.
                if (extensionAugmentedLengthSquareMove.IsValid && !board.IsFree(extensionAugmentedLengthSquareMove))
                    break;

                Points.BoardCaseBonus bonus = Points.GetBonusAt(squareMove);

                if (bonus != Points.BoardCaseBonus.NONE)
                    boardCaseBonuses.Add(bonus);

                // Depth 1 uses Get1LengthWordWeight; depths 2 and 3 use fixed values that depend
                // on whether a word bonus was met.
                int wordWeight = GetXLengthWordWeight(isFrontExtension, extensionLettersNumber, boardCaseBonuses);

                if (extensionLettersNumber == 1)
                {
                    int _1LengthAllLettersExtensionsNumber =
                        GetExtensionsNumber(_1LengthAllLettersExtensions);
                    int _1LengthStillLettersExtensionsNumber =
                        GetExtensionsNumber(_1LengthStillLettersExtensions);

                    // Pooled pull-and-hand extensions count half as much as extensions the hand
                    // alone can play.
                    float allLettersExtensionsCoef = 0.5f;
                    float stillLettersExtensionsCoef = 1f;

                    // Only front extensions score here; Get1LengthExtensionsWeight returns 0 for
                    // the back side.
                    weight += Get1LengthExtensionsWeight(
                        _1LengthAllLettersExtensionsNumber,
                        isFrontExtension, allLettersExtensionsCoef);
                    weight += Get1LengthExtensionsWeight(
                        _1LengthStillLettersExtensionsNumber,
                        isFrontExtension, stillLettersExtensionsCoef);

                    // Front with 6 pooled copies over 3 letters and a double-letter bonus
                    // (wordWeight 50 + 50): min(4, 6) × 3 × 100 × 0.5 = 600.
                    weight += (int) (Math.Min(4, GetExtensionsNumber(_1LengthAllLettersExtensions)) *
                                     GetExtensionsVariety(_1LengthAllLettersExtensions) * wordWeight *
                                     allLettersExtensionsCoef);

                    weight += (int)(Math.Min(4, GetExtensionsNumber(_1LengthStillLettersExtensions)) *
                                    GetExtensionsVariety(_1LengthStillLettersExtensions) * wordWeight *
                                    stillLettersExtensionsCoef);
                }
                else
                {
                    // Depth 2 uses the 2-letter cache and depth 3 the 3-letter cache; for back
                    // extensions both are null.
                    IDictionary<string, IEnumerable<string>> _XLengthExtensions =
                        extensionLettersNumber == 2 ? _2LengthExtensions : _3LengthExtensions;

                    Dictionary<string, int> _XLenghtExtensions = GetXLengthExtensions(newWord.Word,
                        extensionLettersNumber, lettersPull, stillHandLetters, isFrontExtension,
                        _XLengthExtensions, odsNum, vocLevel);

                    // Each distinct extension string counts once, times the depth's word weight.
                    weight += GetExtensionsNumber(_XLenghtExtensions) * wordWeight;
                }

                // Moves one square further out on the extension's side.
                if (isFrontExtension)
                    squareMove.GoBack();
                else
                    squareMove.GoNext();
            }

            return weight;
        }

        /// <summary>
        /// Back extensions always score 0 here. Front: 1 extension gives 0, 2 to 4 give (n − 1) ×
        /// 100, more than 4 give 400, and the result is scaled by coef. For 3 front extensions at
        /// coef 0.5: 200 × 0.5 = 100.
        /// </summary>
        private static int Get1LengthExtensionsWeight(int _1LengthExtensionsNumber, bool isFrontExtension, float coef)
        {
            int weight = 0;

            if (isFrontExtension)
            {
                if (_1LengthExtensionsNumber > 0)
                {
                    if (_1LengthExtensionsNumber > 4)
                        weight += 400;
                    else if (_1LengthExtensionsNumber > 1)
                        weight += (_1LengthExtensionsNumber - 1) * 100;
                }
            }

            return (int) (weight * coef);
        }

        private static int ComputeBoardOpeningPosition(Board board, NewWord newWord, int front1LengthExtensionsNumber,
            int front1LengthExtensionsVariety, int back1LengthExtensionsNumber, int back1LengthExtensionsVariety)
        {
            // The five parts are independent; each reads the board and the word's placement.
            int privilegeTopLeftBoardPartWeight = ComputePrivilegeTopLeftBoardPartWeight(newWord);

            int bigBonusOpeningWeight = ComputeBigBonusOpeningWeight(board, newWord);

            int bonusExtensionOpeningWeight = ComputeBonusExtensionOpeningWeight(
                board, newWord, front1LengthExtensionsNumber, front1LengthExtensionsVariety,
                back1LengthExtensionsNumber, back1LengthExtensionsVariety);

            int bonusExtensionClosingWeight = ComputeBonusExtensionClosingWeight(
                board, newWord, front1LengthExtensionsNumber, back1LengthExtensionsNumber);

            int legendreOpeningWeight = ComputeLegendreOpeningWeight(board, newWord);

            return privilegeTopLeftBoardPartWeight +
                   bigBonusOpeningWeight +
                   bonusExtensionOpeningWeight +
                   bonusExtensionClosingWeight +
                   legendreOpeningWeight;
        }

        private static int ComputePrivilegeTopLeftBoardPartWeight(NewWord newWord)
        {
            // 28 is the largest possible sum of line and column indices (14 + 14). A start at (2,
            // 3) gives 3 × (28 − 5) = 69; the far corner (14, 14) gives 0.
            int topLeftDistance = 28 - (newWord.StartingSquare.LineIndex + newWord.StartingSquare.ColIndex);
            // The weight drops by 3 for each step of line or column away from index 0.
            return 3 * topLeftDistance;
        }

        private static int ComputeBigBonusOpeningWeight(Board board, NewWord newWord)
        {
            int weight = 0;

            // 70 per opened quadruple square position, plus 200 when a nonuple position is opened.
            weight += ComputeQuadrupleOpenedWeight(board, newWord);
            weight += ComputeNonupleOpenedWeight(board, newWord);

            return weight;
        }

        private static int ComputeBonusExtensionOpeningWeight(Board board, NewWord newWord, int front1LengthExtensionsNumber,
            int front1LengthExtensionsVariety, int back1LengthExtensionsNumber, int back1LengthExtensionsVariety)
        {
            int weight = 0;

            // Each of the three opening checks reads the same 1-letter extension counts and adds
            // its own bonus.
            weight += ComputeTripleBonusExtensionOpening(board, newWord, front1LengthExtensionsNumber,
                front1LengthExtensionsVariety, back1LengthExtensionsNumber,
                back1LengthExtensionsVariety);
            weight += ComputeDoubleBonusExtensionOpening(board, newWord, front1LengthExtensionsNumber,
                front1LengthExtensionsVariety, back1LengthExtensionsNumber,
                back1LengthExtensionsVariety);
            weight += ComputeQuadrupleBonusExtensionOpening(board, newWord, front1LengthExtensionsNumber,
                front1LengthExtensionsVariety, back1LengthExtensionsNumber,
                back1LengthExtensionsVariety);

            return weight;
        }

        private static int ComputeBonusExtensionClosingWeight(Board board, NewWord newWord, int front1LengthExtensionsNumber,
            int back1LengthExtensionsNumber)
        {
            int weight = 0;

            // The only closing check is for squares at indices 1 and 13 whose edge square stays
            // empty.
            weight += ComputeTripleBonusExtensionClosing(board, newWord,
                front1LengthExtensionsNumber, back1LengthExtensionsNumber);

            return weight;
        }

        /// <summary>
        /// Checks each side separately with that side's extension count and variety.
        /// </summary>
        private static int ComputeQuadrupleBonusExtensionOpening(Board board, NewWord newWord, int front1LengthExtensionsNumber,
            int front1LengthExtensionsVariety, int back1LengthExtensionsNumber, int back1LengthExtensionsVariety)
        {
            int weight = 0;

            weight += ComputeQuadrupleBonusExtensionOpening(board, newWord, front1LengthExtensionsNumber,
                front1LengthExtensionsVariety, true);
            weight += ComputeQuadrupleBonusExtensionOpening(board, newWord, back1LengthExtensionsNumber,
                back1LengthExtensionsVariety, false);

            return weight;
        }

        /// <summary>
        /// Needs an extension on this side and a free square next to the word at index 4 or 10. The
        /// word's line or column index must be 4 to 10 inclusive. The two squares at indices 4 and
        /// 10 across that side must be free, and then it adds 35 + 15 × min(4, n) × variety. For n
        /// = 2 and variety 2 that is 95.
        /// </summary>
        private static int ComputeQuadrupleBonusExtensionOpening(Board board, NewWord newWord, int _1LengthExtensionsNumber,
            int _1LengthExtensionsVariety, bool isFrontExtension)
        {
            int weight = 0;

            if (_1LengthExtensionsNumber > 0)
            {
                // The square an extension letter would occupy, before the word for front and after
                // it for back.
                var nextSquareMove = isFrontExtension ? newWord.StartingSquare.PreviousSquare : newWord.LastSquare.NextSquare;
                if (nextSquareMove.IsValid && board.IsFree(nextSquareMove))
                {
                    Direction direction = newWord.Direction;
                    // For a horizontal word this is its line; for a vertical word its column.
                    int startLetterLineColIndex = direction == Direction.HORIZONTAL
                        ? newWord.StartingSquare.LineIndex
                        : newWord.StartingSquare.ColIndex;

                    int extensionCaseIndex = nextSquareMove.IndexInRowOrCol;
                    // Only an extension square at index 4 or 10 along the word's line qualifies.
                    if (extensionCaseIndex == 4 || extensionCaseIndex == 10)
                        if (startLetterLineColIndex >= 4 && startLetterLineColIndex <= 10)
                        {
                            const int beg = 4;
                            const int end = 10;

                            // In IsFree argument order: front horizontal checks (4, 4) and (10,
                            // 4). Back horizontal checks (4, 10) and (10, 10). Front vertical
                            // checks (4, 4) and (4, 10), and back vertical checks (10, 4) and (10,
                            // 10).
                            int square1LineIndex = isFrontExtension ? beg : direction == Direction.HORIZONTAL ? beg : end;
                            int square1ColIndex = isFrontExtension ? beg : direction == Direction.HORIZONTAL ? end : beg;
                            int square2LineIndex = isFrontExtension ? direction == Direction.HORIZONTAL ? end : beg : end;
                            int square2ColIndex = isFrontExtension ? direction == Direction.HORIZONTAL ? beg : end : end;

                            var canInterestingNotBonusSquare1 =
                                board.IsFree(square1LineIndex, square1ColIndex);
                            var canInterestingNotBonusSquare2 =
                                board.IsFree(square2LineIndex, square2ColIndex);
                            // Both squares must be free; one occupied square cancels the bonus.
                            if (canInterestingNotBonusSquare1 && canInterestingNotBonusSquare2)
                            {
                                weight += 35 +
                                          15 *
                                          Math.Min(4, _1LengthExtensionsNumber) *
                                          _1LengthExtensionsVariety;
                            }
                        }
                }
            }

            return weight;
        }

        private static int ComputeTripleBonusExtensionOpening(Board board, NewWord newWord, int front1LengthExtensionsNumber,
            int front1LengthExtensionsVariety, int back1LengthExtensionsNumber, int back1LengthExtensionsVariety)
        {
            int weight = 0;

            // Front: the word starts at index 1, the square at index 0 is free, and a front
            // extension exists.
            if (front1LengthExtensionsNumber > 0)
                if (newWord.StartIndexInRowOrCol == 1)
                    if (board.IsFree(newWord.StartingSquare.PreviousSquare))
                    {
                        weight += ComputeTripleBonusExtensionOpening(board, newWord, true, front1LengthExtensionsNumber,
                            front1LengthExtensionsVariety);
                    }

            // Back: the word ends at index 13, the square at index 14 is free, and a back
            // extension exists.
            if (back1LengthExtensionsNumber > 0)
                if (newWord.LastIndexInRowOrCol == 13)
                    if (board.IsFree(newWord.LastSquare.NextSquare))
                    {
                        weight += ComputeTripleBonusExtensionOpening(board, newWord, false, back1LengthExtensionsNumber,
                            back1LengthExtensionsVariety);
                    }

            return weight;
        }

        private static int ComputeTripleBonusExtensionOpening(Board board, NewWord newWord, bool isFrontExtension,
            int _1LengthExtensionsNumber, int _1LengthExtensionsVariety)
        {
            Direction direction = newWord.Direction;
            int startLetterLineColIndex = direction == Direction.HORIZONTAL
                ? newWord.StartingSquare.LineIndex
                : newWord.StartingSquare.ColIndex;

            int freeTipSquaresCount = 0;
            // The index along the word's direction where the checked squares lie: the line's first
            // square for front, its last for back.
            int alternativeLineColIndex = isFrontExtension ? 0 : 14;
            // The checked squares depend on which half of the board holds the word's line.
            if (startLetterLineColIndex < 7)
            {
                if (board.IsFree(direction == Direction.HORIZONTAL ? 0 : alternativeLineColIndex,
                    direction == Direction.HORIZONTAL ? alternativeLineColIndex : 0))
                    freeTipSquaresCount++;
                if (board.IsFree(direction == Direction.HORIZONTAL ? 7 : alternativeLineColIndex,
                    direction == Direction.HORIZONTAL ? alternativeLineColIndex : 7))
                    freeTipSquaresCount++;
            }
            else if (startLetterLineColIndex > 7)
            {
                if (board.IsFree(direction == Direction.HORIZONTAL ? 14 : alternativeLineColIndex,
                    direction == Direction.HORIZONTAL ? alternativeLineColIndex : 14))
                    freeTipSquaresCount++;
                if (board.IsFree(direction == Direction.HORIZONTAL ? 7 : alternativeLineColIndex,
                    direction == Direction.HORIZONTAL ? alternativeLineColIndex : 7))
                    freeTipSquaresCount++;
            }

            return 40 +
                   25 * freeTipSquaresCount *
                   Math.Min(4, _1LengthExtensionsNumber) * _1LengthExtensionsVariety;
        }

        /// <summary>
        /// The counterpart of the triple opening: a free edge square next to a word at index 1 or
        /// 13 that nothing can extend into costs 150 per side.
        /// </summary>
        private static int ComputeTripleBonusExtensionClosing(Board board, NewWord newWord, int front1LengthExtensionsNumber,
            int back1LengthExtensionsNumber)
        {
            int weight = 0;

            // Only a word starting exactly at index 1 with its edge square free and no front
            // extension is penalised.
            if (front1LengthExtensionsNumber == 0)
                if (newWord.StartIndexInRowOrCol == 1)
                    if (board.IsFree(newWord.StartingSquare.PreviousSquare))
                    {
                        weight += -150;
                    }

            if (back1LengthExtensionsNumber == 0)
                if (newWord.LastIndexInRowOrCol == 13)
                    if (board.IsFree(newWord.LastSquare.NextSquare))
                    {
                        weight += -150;
                    }

            return weight;
        }

        private static int ComputeDoubleBonusExtensionOpening(Board board, NewWord newWord, int front1LengthExtensionsNumber,
            int front1LengthExtensionsVariety, int back1LengthExtensionsNumber, int back1LengthExtensionsVariety)
        {
            int weight = 0;

            weight += ComputeDoubleBonusExtensionOpening(board, newWord,
                front1LengthExtensionsNumber, front1LengthExtensionsVariety, true);
            weight += ComputeDoubleBonusExtensionOpening(board, newWord,
                back1LengthExtensionsNumber, back1LengthExtensionsVariety, false);
            return weight;
        }

        /// <summary>
        /// Maps the extension square's index (1/13, 2/12, 3/11, 4/10) to a distance factor and an
        /// alternative index. It then checks two candidate squares and weighs the nearer free one
        /// by its distance from the word's line. Other indices add nothing.
        /// </summary>
        private static int ComputeDoubleBonusExtensionOpening(Board board, NewWord newWord, int _1LengthExtensionsNumber, int _1LengthExtensionsVariety,
            bool isFrontExtension)
        {
            int weight = 0;

            // Without an extension on this side the square cannot be used, so there is nothing to
            // weigh.
            if (_1LengthExtensionsNumber > 0)
            {
                SquareMove nextSquareMove = isFrontExtension ? newWord.StartingSquare.PreviousSquare : newWord.LastSquare.NextSquare;

                if (nextSquareMove.IsValid && board.IsFree(nextSquareMove))
                {
                    Direction direction = newWord.Direction;
                    int startLetterLineColIndex = direction == Direction.HORIZONTAL
                        ? newWord.StartingSquare.LineIndex
                        : newWord.StartingSquare.ColIndex;

                    // −1 marks "index not handled", checked after the switch.
                    int squaresDistanceWeightMultiplicator = -1;
                    int alternativeLineColIndex = -1;
                    bool isException = false;
                    // The switch pairs indices symmetric around the middle; index 7 and indices 0,
                    // 5, 6, 8, 9, 14 fall through with the factor still −1.
                    switch (nextSquareMove.IndexInRowOrCol)
                    {
                        case 1:
                        case 13:
                            squaresDistanceWeightMultiplicator = 1;
                            alternativeLineColIndex = 13;
                            break;
                        case 2:
                        case 12:
                            squaresDistanceWeightMultiplicator = 2;
                            alternativeLineColIndex = 12;
                            break;
                        case 3:
                        case 11:
                            squaresDistanceWeightMultiplicator = 3;
                            alternativeLineColIndex = 11;
                            break;
                        case 4:
                        case 10:
                            // At index 4 or 10, both candidate squares being free cancels the
                            // bonus; the quadruple check covers that layout.
                            isException = true;
                            squaresDistanceWeightMultiplicator = 4;
                            alternativeLineColIndex = 10;
                            break;
                    }

                    if (squaresDistanceWeightMultiplicator > -1)
                    {
                        // Builds the two candidate squares from the factor and its mirrored index,
                        // swapping coordinates by direction and side as in the quadruple check.
                        int square1LineIndex = isFrontExtension ? squaresDistanceWeightMultiplicator :
                            direction == Direction.HORIZONTAL ? squaresDistanceWeightMultiplicator : alternativeLineColIndex;
                        int square1ColIndex = isFrontExtension ? squaresDistanceWeightMultiplicator :
                            direction == Direction.HORIZONTAL ? alternativeLineColIndex : squaresDistanceWeightMultiplicator;
                        int square2LineIndex = isFrontExtension ? direction == Direction.HORIZONTAL ?
                            alternativeLineColIndex : squaresDistanceWeightMultiplicator : alternativeLineColIndex;
                        int square2ColIndex = isFrontExtension ? direction == Direction.HORIZONTAL ?
                            squaresDistanceWeightMultiplicator : alternativeLineColIndex : alternativeLineColIndex;

                        bool canInterestingNotBonusSquare1 = board.IsFree(square1LineIndex, square1ColIndex);
                        bool canInterestingNotBonusSquare2 = board.IsFree(square2LineIndex, square2ColIndex);

                        // Non-short-circuit & on bools. It excludes the index 4/10 case with both
                        // squares free and needs at least one free square.
                        if (!(isException & canInterestingNotBonusSquare1 & canInterestingNotBonusSquare2) &&
                            (canInterestingNotBonusSquare1 || canInterestingNotBonusSquare2))
                        {
                            // int.MaxValue stands for "not free" so Math.Min picks the other
                            // distance. At least one square is free here, so the minimum is
                            // finite.
                            int squaresDistance1 = canInterestingNotBonusSquare1 ?
                                Math.Abs(startLetterLineColIndex -
                                         (direction == Direction.HORIZONTAL ? square1LineIndex : square1ColIndex)) :
                                int.MaxValue;
                            int squaresDistance2 = canInterestingNotBonusSquare2 ?
                                Math.Abs(startLetterLineColIndex -
                                         (direction == Direction.HORIZONTAL ? square2LineIndex : square2ColIndex)) :
                                int.MaxValue;

                            int squaresDistance = Math.Min(squaresDistance1, squaresDistance2);
                            // Distances 1 to 6 qualify; 0 means the word lies on that square's
                            // line and gets nothing.
                            if (squaresDistance > 0 && squaresDistance < 7)
                            {
                                // Distance 1 gives 20, 3 gives 12, 6 gives max(4, 0) = 4. For
                                // distance 2 with n = 2 and variety 1: 25 + 16 × 2 × 1 = 57.
                                int extensionOpeningWeight =
                                    Math.Max(4, 20 - 4 * (squaresDistance - 1));

                                weight += 25 +
                                          extensionOpeningWeight *
                                          Math.Min(4, _1LengthExtensionsNumber) *
                                          _1LengthExtensionsVariety;
                            }
                        }
                    }
                }
            }

            return weight;
        }

        private static int ComputeQuadrupleOpenedWeight(Board board, NewWord newWord)
        {
            int startLetterLineColIndex = newWord.Direction == Direction.HORIZONTAL
                ? newWord.StartingSquare.LineIndex
                : newWord.StartingSquare.ColIndex;
            // 70 for each of the two positions GetQuadrupleOpenedNumber finds open, so 0, 70 or
            // 140.
            return GetQuadrupleOpenedNumber(board, newWord, startLetterLineColIndex) *
                   70;
        }

        private static int GetQuadrupleOpenedNumber(Board board, NewWord newWord, int lineColIndex)
        {
            int result = 0;

            Direction direction = newWord.Direction;

            // Only words whose line or column index is strictly between 4 and 10.
            if (lineColIndex > 4 && lineColIndex < 10)
            {
                // First position: the squares at (4, 4) and the matching 10-side square must be
                // free. The word must span index 4, and its own square there must be free, so this
                // move places it.
                if (board.IsFree(4, 4))
                {
                    if (board.IsFree(direction == Direction.HORIZONTAL ? 10 : 4, direction == Direction.HORIZONTAL ? 4 : 10))
                        if (newWord.StartIndexInRowOrCol <= 4 && newWord.LastIndexInRowOrCol >= 4)
                        {
                            if (board.IsFree(direction == Direction.HORIZONTAL ? lineColIndex : 4,
                                direction == Direction.HORIZONTAL ? 4 : lineColIndex))
                            {
                                result++;
                            }
                        }
                }

                // Second position, mirrored at index 10: the matching square and (10, 10) must be
                // free, and the word must span index 10 with that square free.
                if (board.IsFree(direction == Direction.HORIZONTAL ? 4 : 10, direction == Direction.HORIZONTAL ? 10 : 4))
                    if (board.IsFree(10, 10))
                        if (newWord.StartIndexInRowOrCol <= 10 && newWord.LastIndexInRowOrCol >= 10)
                        {
                            if (board.IsFree(direction == Direction.HORIZONTAL ? lineColIndex : 10,
                                direction == Direction.HORIZONTAL ? 10 : lineColIndex))
                            {
                                result++;
                            }
                        }
            }

            return result;
        }

        private static int ComputeNonupleOpenedWeight(Board board, NewWord newWord)
        {
            bool canOpenBonusFactor9 = false;

            Direction direction = newWord.Direction;

            int startLetterLineColIndex = direction == Direction.HORIZONTAL
                ? newWord.StartingSquare.LineIndex
                : newWord.StartingSquare.ColIndex;

            // A word spanning index 0 to 14 only takes this branch; the index-14 end is never
            // checked because of the else.
            if (newWord.StartIndexInRowOrCol == 0)
            {
                if (board.IsFree(newWord.StartingSquare))
                {
                    // The mid-edge square at index 7 on the word's starting edge must be free.
                    if (board.IsFree(direction == Direction.HORIZONTAL ? 7 : 0, direction == Direction.HORIZONTAL ? 0 : 7))
                    {
                        if (startLetterLineColIndex > 0 && startLetterLineColIndex < 7)
                        {
                            canOpenBonusFactor9 = board.IsFree(0, 0);
                        }
                        else if (startLetterLineColIndex > 7 && startLetterLineColIndex < 14)
                        {
                            canOpenBonusFactor9 =
                                board.IsFree(direction == Direction.HORIZONTAL ? 14 : 0,
                                    direction == Direction.HORIZONTAL ? 0 : 14);
                        }
                    }
                }
            }
            else if (newWord.LastIndexInRowOrCol == 14)
            {
                // The last letter must be placed by this move.
                if (board.IsFree(newWord.LastSquare))
                {
                    if (board.IsFree(direction == Direction.HORIZONTAL ? 7 : 14, direction == Direction.HORIZONTAL ? 14 : 7))
                    {
                        if (startLetterLineColIndex > 0 && startLetterLineColIndex < 7)
                        {
                            canOpenBonusFactor9 =
                                board.IsFree(direction == Direction.HORIZONTAL ? 0 : 14,
                                    direction == Direction.HORIZONTAL ? 14 : 0);
                        }
                        else if (startLetterLineColIndex > 7 && startLetterLineColIndex < 14)
                        {
                            canOpenBonusFactor9 = board.IsFree(14, 14);
                        }
                    }
                }
            }

            // A yes/no result: 200 or 0, no gradation.
            return !canOpenBonusFactor9 ? 0 : 200;
        }

        public string ToDebugStringUntil(int number)
        {
            string stringResult = "";

            // Stops at number or at Count, whichever comes first; null entries are skipped, though
            // Get returns null only past the end.
            for (int i = 0; i < Count && i < number; i++)
            {
                NewWord newWord = Get(i);
                if (newWord != null) stringResult += newWord.ToDebugString() + "\n";
            }

            return stringResult;
        }

        /// <summary>
        /// Sum of the two Legendre checks: TLDW at indices 1, 5, 9, 13 and DLTW along the line-end
        /// edges.
        /// </summary>
        private static int ComputeLegendreOpeningWeight(Board board, NewWord newWord)
        {
            int weight = 0;

            weight += ComputeTldwLegendreOpeningWeight(board, newWord);
            weight += ComputeDltwLegendreOpeningWeight(board, newWord);

            return weight;
        }

        private static int ComputeTldwLegendreOpeningWeight(Board board, NewWord newWord)
        {
            LegendreOpenedType legendreOpenedType = LegendreOpenedType.NONE;

            Direction direction = newWord.Direction;
            int startingIndex = direction == Direction.HORIZONTAL ? newWord.StartingSquare.LineIndex : newWord.StartingSquare.ColIndex;

            switch (startingIndex)
            {
                case 1:
                case 5:
                case 9:
                case 13:
                    break;
                default:
                    bool canJouerFrontALaDoubleLettre = false;
                    bool canJouerBackALaDoubleLettre = false;

                    // else-if: index 13 is checked only when the word does not cover index 1.
                    if (newWord.StartIndexInRowOrCol <= 1 && newWord.LastIndexInRowOrCol >= 1)
                    {
                        int col = direction == Direction.HORIZONTAL ? startingIndex : 1;
                        int row = direction == Direction.HORIZONTAL ? 1 : startingIndex;

                        // The word's own square at index 1 must be free, so this move places a
                        // letter there.
                        if (board.IsFree(col, row))
                        {
                            // In IsFree argument order: (1, 1) and the square at index 5 along the
                            // same edge.
                            canJouerFrontALaDoubleLettre =
                                board.IsFree(1, 1) &&
                                board.IsFree(direction == Direction.HORIZONTAL ? 5 : 1,
                                    direction == Direction.HORIZONTAL ? 1 : 5);
                            // The squares at indices 13 and 9 along the same edge.
                            canJouerBackALaDoubleLettre =
                                board.IsFree(direction == Direction.HORIZONTAL ? 13 : 1,
                                    direction == Direction.HORIZONTAL ? 1 : 13) &&
                                board.IsFree(direction == Direction.HORIZONTAL ? 9 : 1,
                                    direction == Direction.HORIZONTAL ? 1 : 9);
                        }
                    }
                    else if (newWord.StartIndexInRowOrCol <= 13 && newWord.LastIndexInRowOrCol >= 13)
                    {
                        int col = direction == Direction.HORIZONTAL ? startingIndex : 13;
                        int row = direction == Direction.HORIZONTAL ? 13 : startingIndex;

                        if (board.IsFree(col, row))
                        {
                            canJouerFrontALaDoubleLettre =
                                board.IsFree(direction == Direction.HORIZONTAL ? 1 : 13,
                                    direction == Direction.HORIZONTAL ? 13 : 1) &&
                                board.IsFree(direction == Direction.HORIZONTAL ? 5 : 13,
                                    direction == Direction.HORIZONTAL ? 13 : 5);
                            canJouerBackALaDoubleLettre =
                                board.IsFree(13, 13) &&
                                board.IsFree(direction == Direction.HORIZONTAL ? 9 : 13,
                                    direction == Direction.HORIZONTAL ? 13 : 9);
                        }
                    }

                    if (canJouerFrontALaDoubleLettre || canJouerBackALaDoubleLettre)
                        if (startingIndex < 7)
                        {
                            if (canJouerFrontALaDoubleLettre)
                                switch (startingIndex)
                                {
                                    case 0:
                                    case 6:
                                        legendreOpenedType = LegendreOpenedType.HARD;
                                        break;
                                    default:
                                        legendreOpenedType = LegendreOpenedType.EASY;
                                        break;
                                }
                        }
                        else if (startingIndex > 7)
                        {
                            if (canJouerBackALaDoubleLettre)
                                switch (startingIndex)
                                {
                                    case 8:
                                    case 14:
                                        legendreOpenedType = LegendreOpenedType.HARD;
                                        break;
                                    default:
                                        legendreOpenedType = LegendreOpenedType.EASY;
                                        break;
                                }
                        }
                        else
                        {
                            if (canJouerFrontALaDoubleLettre && canJouerBackALaDoubleLettre)
                                legendreOpenedType = LegendreOpenedType.DOUBLE_VERY_HARD;
                        }

                    break;
            }

            // 30 for EASY, 15 for HARD, 10 for DOUBLE_VERY_HARD.
            switch (legendreOpenedType)
            {
                case LegendreOpenedType.EASY:
                    return 30;
                case LegendreOpenedType.HARD:
                    return 15;
                case LegendreOpenedType.DOUBLE_VERY_HARD:
                    return 10;
                case LegendreOpenedType.NONE:
                    return 0;
                default:
                    Tools.AssertTool.ShouldNotBeCalled();
                    return 0;
            }
        }

        private static int ComputeDltwLegendreOpeningWeight(Board board, NewWord newWord)
        {
            LegendreOpenedType legendreOpenedType = LegendreOpenedType.NONE;

            Direction direction = newWord.Direction;
            int startingIndex = direction == Direction.HORIZONTAL ? newWord.StartingSquare.LineIndex : newWord.StartingSquare.ColIndex;

            // && binds tighter than ||: (start at 0 and free) or (end at 14 and free).
            if ((newWord.StartIndexInRowOrCol == 0 && board.IsFree(newWord.StartingSquare)) ||
                newWord.LastIndexInRowOrCol == 14 && board.IsFree(newWord.LastSquare))
                switch (startingIndex)
                {
                    case 3:
                    case 11:
                        break;
                    default:
                        bool canJouerVFrontDLTW = false;
                        bool canJouerRFrontDLTW = false;
                        bool canJouerRBackDLTW = false;
                        bool canJouerVBackDLTW = false;

                        // Both ends may qualify, but only the start side is examined when the word
                        // starts at 0.
                        if (newWord.StartIndexInRowOrCol == 0)
                        {
                            // The pair 0–3; for a horizontal word these are positions (0, 0) and
                            // (3, 0) in IsFree argument order.
                            canJouerVFrontDLTW = board.IsFree(0, 0) && board.IsFree(direction == Direction.HORIZONTAL ? 3 : 0, direction == Direction.HORIZONTAL ? 0 : 3);
                            // The pair 3–7.
                            canJouerRFrontDLTW = board.IsFree(direction == Direction.HORIZONTAL ? 3 : 0, direction == Direction.HORIZONTAL ? 0 : 3) && board.IsFree(direction == Direction.HORIZONTAL ? 7 : 0, direction == Direction.HORIZONTAL ? 0 : 7);
                            // The pair 7–11.
                            canJouerRBackDLTW = board.IsFree(direction == Direction.HORIZONTAL ? 7 : 0, direction == Direction.HORIZONTAL ? 0 : 7) && board.IsFree(direction == Direction.HORIZONTAL ? 11 : 0, direction == Direction.HORIZONTAL ? 0 : 11);
                            // The pair 11–14.
                            canJouerVBackDLTW = board.IsFree(direction == Direction.HORIZONTAL ? 11 : 0, direction == Direction.HORIZONTAL ? 0 : 11) && board.IsFree(direction == Direction.HORIZONTAL ? 14 : 0, direction == Direction.HORIZONTAL ? 0 : 14);
                        }
                        else if (newWord.LastIndexInRowOrCol == 14)
                        {
                            // The same four pairs along the edge at index 14.
                            canJouerVFrontDLTW = board.IsFree(direction == Direction.HORIZONTAL ? 0 : 14, direction == Direction.HORIZONTAL ? 14 : 0) && board.IsFree(direction == Direction.HORIZONTAL ? 3 : 14, direction == Direction.HORIZONTAL ? 14 : 3);
                            canJouerRFrontDLTW = board.IsFree(direction == Direction.HORIZONTAL ? 3 : 14, direction == Direction.HORIZONTAL ? 14 : 3) && board.IsFree(direction == Direction.HORIZONTAL ? 7 : 14, direction == Direction.HORIZONTAL ? 14 : 7);
                            canJouerRBackDLTW = board.IsFree(direction == Direction.HORIZONTAL ? 7 : 14, direction == Direction.HORIZONTAL ? 14 : 7) && board.IsFree(direction == Direction.HORIZONTAL ? 11 : 14, direction == Direction.HORIZONTAL ? 14 : 11);
                            canJouerVBackDLTW = board.IsFree(direction == Direction.HORIZONTAL ? 11 : 14, direction == Direction.HORIZONTAL ? 14 : 11) && board.IsFree(direction == Direction.HORIZONTAL ? 14 : 14, direction == Direction.HORIZONTAL ? 14 : 14);
                        }

                        if (canJouerVFrontDLTW || canJouerRFrontDLTW || canJouerRBackDLTW || canJouerVBackDLTW)
                            if (startingIndex < 7)
                            {
                                if (startingIndex == 0)
                                {
                                    if (canJouerRFrontDLTW)
                                        legendreOpenedType = LegendreOpenedType.HARD;
                                }
                                else if (canJouerVFrontDLTW || canJouerRFrontDLTW)
                                {
                                    legendreOpenedType = LegendreOpenedType.EASY;
                                }
                            }
                            else if (startingIndex > 7)
                            {
                                if (startingIndex == 14)
                                {
                                    if (canJouerRBackDLTW)
                                        legendreOpenedType = LegendreOpenedType.HARD;
                                }
                                else if (canJouerRBackDLTW || canJouerVBackDLTW)
                                {
                                    legendreOpenedType = LegendreOpenedType.EASY;
                                }
                            }
                            else
                            {
                                if (canJouerVFrontDLTW && canJouerVBackDLTW)
                                    legendreOpenedType = LegendreOpenedType.DOUBLE_VERY_HARD;
                            }

                        break;
                }

            // EASY gives 30; HARD and DOUBLE_VERY_HARD both give 10.
            switch (legendreOpenedType)
            {
                case LegendreOpenedType.EASY:
                    return 30;
                case LegendreOpenedType.HARD:
                    return 10;
                case LegendreOpenedType.DOUBLE_VERY_HARD:
                    return 10;
                case LegendreOpenedType.NONE:
                    return 0;
                default:
                    Tools.AssertTool.ShouldNotBeCalled();
                    return 0;
            }
        }

        /// <summary>
        /// For each letter placed on a free square, scores the cross line through it. It counts the
        /// letters that could extend that cross word just before and just after it. Each letter
        /// adds round(copies × 0.5) + 2 × variety.
        /// </summary>
        private static int ComputeLettersAround(Board board, NewWord newWord, List<char> lettersPull,
            HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            int newWordOrthogonallyPointsAroundWeight = 0;
            SquareMove analyzedSquareMove = new SquareMove(newWord.StartingSquare);
            string wordString = newWord.Word;
            // Walks the word's squares with a separate SquareMove built from the start square.
            for (int wordIndex = 0; wordIndex < wordString.Length; wordIndex++)
            {
                char wordChar = wordString[wordIndex];
                SquareMove orthogonalSquareMove = analyzedSquareMove.OrthogonalSquare;
                // Free squares of the word are the ones this move fills; occupied ones already
                // belong to crossing words and are skipped.
                if (board.IsFree(orthogonalSquareMove))
                {
                    // Letters that fit in the first free square before the cross run through this
                    // letter, using pooled pull and hand letters without jokers.
                    Dictionary<string, int> frontFreeOrthogonalExtensions = AnalyseFrontOrthogonalWord(wordChar,
                        orthogonalSquareMove, board, lettersPull, stillHandLetters, odsNum, vocLevel);
                    Dictionary<string, int> backFreeOrthogonalExtensions = AnalyseBackOrthogonalWord(wordChar,
                        orthogonalSquareMove, board, lettersPull, stillHandLetters, odsNum, vocLevel);

                    // Sums repetitions from both sides; the name says length but the value is a
                    // count of letter copies.
                    int extensionsMaxLength = GetExtensionsNumber(frontFreeOrthogonalExtensions) +
                                              GetExtensionsNumber(backFreeOrthogonalExtensions);
                    int extensionsVariety = GetExtensionsVariety(frontFreeOrthogonalExtensions) +
                                           GetExtensionsVariety(backFreeOrthogonalExtensions);

                    // Math.Round rounds halves to even: copies 3 + 2 = 5 gives round(2.5) = 2,
                    // plus variety (1 + 1) × 2 = 4, total 6.
                    newWordOrthogonallyPointsAroundWeight +=
                        (int) (Math.Round(extensionsMaxLength * 0.5) + extensionsVariety * 2);
                }

                analyzedSquareMove.GoNext();
            }

            return newWordOrthogonallyPointsAroundWeight;
        }

        /// <summary>
        /// Finds the free square in front of the cross run that contains the new letter. If another
        /// word lies just beyond that square, its letters become the prefix and the cross run
        /// becomes the suffix. Returns which single letters could fill that square, or nothing when
        /// the run reaches the board edge.
        /// </summary>
        private static Dictionary<string, int> AnalyseFrontOrthogonalWord(char newWordLetter, SquareMove wordSquare, Board board,
            List<char> lettersPull, HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            SquareMove analyzedOrthogonalSquare = new SquareMove(wordSquare);
            // Moves back over occupied squares to the first free square before the run, or off the
            // board.
            do
            {
                analyzedOrthogonalSquare.GoBack();
            } while (analyzedOrthogonalSquare.IsValid && !board.IsFree(analyzedOrthogonalSquare));

            // Stays null unless another word sits beyond the free square.
            SquareMove suffixBeginningSquare = null;
            // A valid square here is the free slot an extension letter would take.
            if (analyzedOrthogonalSquare.IsValid)
            {
                // Looks one square further out to see whether the slot is sandwiched against
                // another word.
                analyzedOrthogonalSquare.GoBack();
                if (analyzedOrthogonalSquare.IsValid && !board.IsFree(analyzedOrthogonalSquare))
                {
                    // The slot becomes the prefix/suffix separation. The walk then continues back
                    // over the further word to just before its first letter.
                    suffixBeginningSquare = analyzedOrthogonalSquare.NextSquare;
                    do
                    {
                        analyzedOrthogonalSquare.GoBack();
                        if (!analyzedOrthogonalSquare.IsValid)
                            break;
                    } while (!board.IsFree(analyzedOrthogonalSquare));
                }
                else
                {
                    // Returns to the slot so the GoNext below lands on the run right after it.
                    analyzedOrthogonalSquare.GoNext();
                }
            }
            else
            {
                // The run reaches the board edge, so no letter fits in front.
                return new Dictionary<string, int>();
            }


            // Now on the first square of the text to read: the further word's first letter, or the
            // square after the slot.
            analyzedOrthogonalSquare.GoNext();
            return AnalyzePrefixSuffixOrthogonalWord(analyzedOrthogonalSquare, wordSquare, suffixBeginningSquare, true, newWordLetter,
                board, lettersPull, stillHandLetters, odsNum, vocLevel);
        }

        /// <summary>
        /// The back-side counterpart: the prefix is the whole cross run through the new letter, the
        /// slot is the free square after it, and any word beyond the slot becomes the suffix.
        /// Returns which letters fit in that slot, or nothing when the run reaches the board edge.
        /// </summary>
        private static Dictionary<string, int> AnalyseBackOrthogonalWord(char newWordLetter, SquareMove wordSquare, Board board,
            List<char> lettersPull, HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            // Steps back over letters before the new square to find where the cross run begins.
            SquareMove analyzedOrthogonalSquare = new SquareMove(wordSquare);
            do
            {
                analyzedOrthogonalSquare.GoBack();
            } while (analyzedOrthogonalSquare.IsValid && !board.IsFree(analyzedOrthogonalSquare));

            // The first square of the cross run: a board letter before the new square, or the new
            // square itself.
            SquareMove prefixBeginningSquare = analyzedOrthogonalSquare.NextSquare;

            SquareMove suffixBeginningSquare = null;
            // No IsValid check is needed: wordSquare is free (the caller checks this), so this
            // loop stops there at the latest.
            do
            {
                analyzedOrthogonalSquare.GoNext();
            } while (!board.IsFree(analyzedOrthogonalSquare));

            // Moves past any letters after the new square to the first free square, the slot, or
            // off the board.
            do
            {
                analyzedOrthogonalSquare.GoNext();
            } while (analyzedOrthogonalSquare.IsValid && !board.IsFree(analyzedOrthogonalSquare));

            if (analyzedOrthogonalSquare.IsValid)
            {
                // Peeks one square beyond the slot; a letter there means a second word that the
                // slot would join to the run.
                analyzedOrthogonalSquare.GoNext();
                if (analyzedOrthogonalSquare.IsValid && !board.IsFree(analyzedOrthogonalSquare))
                {
                    suffixBeginningSquare = analyzedOrthogonalSquare.PreviousSquare;
                }
            }
            else
            {
                // The run ends at the board edge, so nothing fits after it.
                return new Dictionary<string, int>();
            }

            // isFrontWord false means reading starts in prefix mode.
            return AnalyzePrefixSuffixOrthogonalWord(prefixBeginningSquare, wordSquare, suffixBeginningSquare, false, newWordLetter,
                board, lettersPull, stillHandLetters, odsNum, vocLevel);
        }

        /// <summary>
        /// Reads squares forward from the start and builds a prefix and a suffix. The separation
        /// square contributes no letter and switches to suffix mode; the intersection contributes
        /// newWordLetter. It returns the single letters that fit between prefix and suffix from
        /// pooled pull and hand, jokers excluded.
        /// </summary>
        private static Dictionary<string, int> AnalyzePrefixSuffixOrthogonalWord(SquareMove orthogonalWordStartSquare,
            SquareMove wordIntersectionSquare, SquareMove prefixSuffixSeparationSquare, bool isFrontWord, char newWordLetter,
            Board board, List<char> lettersPull, HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            string prefix = "";
            string suffix = "";

            // A front analysis without a separation square starts directly in suffix mode, so the
            // slot lies before everything read.
            bool isTreatingSuffix = isFrontWord && prefixSuffixSeparationSquare == null;

            do
            {
                // The slot itself: no letter is added, only the switch to suffix mode.
                if (orthogonalWordStartSquare.Equals(prefixSuffixSeparationSquare))
                {
                    isTreatingSuffix = true;
                }
                else if (orthogonalWordStartSquare.Equals(wordIntersectionSquare))
                {
                    // The new letter is not on the board yet, so it is inserted here by hand.
                    if (isTreatingSuffix)
                        suffix += newWordLetter.ToString();
                    else
                        prefix += newWordLetter.ToString();
                }
                else
                {
                    // Every other square walked must hold a letter; the loop condition keeps it on
                    // occupied squares apart from the slot and the intersection.
                    BoardLetter orthogonalBoardLetter = board.GetBoardLetter(orthogonalWordStartSquare);
                    Tools.AssertTool.AssertIsTrue(!orthogonalBoardLetter.IsEmpty);

                    if (isTreatingSuffix)
                        suffix += orthogonalBoardLetter.Letter.ToString();
                    else
                        prefix += orthogonalBoardLetter.Letter.ToString();
                }

                // Continues while the next square is valid and is the intersection, the slot, or
                // an occupied square.
                orthogonalWordStartSquare.GoNext();
            } while (orthogonalWordStartSquare.IsValid &&
                     (orthogonalWordStartSquare.Equals(wordIntersectionSquare) ||
                      orthogonalWordStartSquare.Equals(prefixSuffixSeparationSquare) ||
                      !board.GetBoardLetter(orthogonalWordStartSquare).IsEmpty));

            // Jokers are excluded, and the pooled (pull and hand) result is returned rather than
            // the hand-only one.
            return Get1LengthExtensions(prefix, suffix, lettersPull, stillHandLetters, false, true, odsNum, vocLevel);
        }

        /// <summary>
        /// Adds three sources of new long-play room: lines crossing the word's letters, the squares
        /// at its ends and the lines parallel to its start and end.
        /// </summary>
        private static int ComputeNewPlacesForScrabbleWeight(Board board, NewWord newWord, bool canScrabbleBefore,
            bool canScrabbleAfter, List<char> lettersPull, HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            int newOrthogonalPlacesToScrabbleWeight =
                GetNewOrthogonalPlacesToScrabble(board, newWord, lettersPull, stillHandLetters, odsNum, vocLevel);
            int newWordEndPlacesToScrabbleWeight = GetNewWordEndPlacesToScrabble(board, newWord, canScrabbleBefore,
                canScrabbleAfter, lettersPull, stillHandLetters, odsNum, vocLevel);
            int newParallelPlacesToScrabbleWeight =
                GetNewParallelPlacesToScrabble(board, newWord, lettersPull, stillHandLetters, odsNum, vocLevel);
            return newWordEndPlacesToScrabbleWeight + newOrthogonalPlacesToScrabbleWeight + newParallelPlacesToScrabbleWeight;
        }

        /// <summary>
        /// For each letter placed this move, scores the crossing line through it in both
        /// directions. The intersection is treated as occupied, so runs are limited to 7.
        /// </summary>
        private static int GetNewOrthogonalPlacesToScrabble(Board board, NewWord newWord, List<char> lettersPull,
            HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            SquareMove analyzedSquareMove = new SquareMove(newWord.StartingSquare);
            string newWordString = newWord.Word;
            int actualWeight = 0;

            for (int charIndex = 0; charIndex < newWordString.Length; charIndex++)
            {
                SquareMove orthogonalSquareMove = analyzedSquareMove.OrthogonalSquare;

                // Occupied squares of the word belong to existing cross words and are skipped.
                if (board.IsFree(orthogonalSquareMove))
                {
                    actualWeight += GetPoundedPlacesToScrabble(board, orthogonalSquareMove, false,
                        RetrieveMode.BOTH,
                        "orthog", lettersPull, stillHandLetters, odsNum, vocLevel);
                }

                analyzedSquareMove.GoNext();
            }

            return actualWeight;
        }

        /// <summary>
        /// Only ends that have a 1-letter extension are examined; canScrabbleBefore and
        /// canScrabbleAfter come from the pooled 1-letter maps.
        /// </summary>
        private static int GetNewWordEndPlacesToScrabble(Board board, NewWord newWord, bool canScrabbleBefore,
            bool canScrabbleAfter, List<char> lettersPull, HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            int actualWeight = 0;

            if (canScrabbleBefore)
                actualWeight += GetNewWordEndPlacesToScrabble(board, newWord.StartingSquare.PreviousSquare,
                    lettersPull, stillHandLetters, odsNum, vocLevel);
            if (canScrabbleAfter)
                actualWeight += GetNewWordEndPlacesToScrabble(board, newWord.LastSquare.NextSquare,
                    lettersPull, stillHandLetters, odsNum, vocLevel);
            return actualWeight;
        }

        /// <summary>
        /// Scores the crossing line through the square just past an end. That square is treated as
        /// free, so the run limit is 6.
        /// </summary>
        private static int GetNewWordEndPlacesToScrabble(Board board, SquareMove wordEndSquare, List<char> lettersPull,
            HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            int weight = 0;

            // A word ending at the board edge has no square past it.
            if (wordEndSquare.IsValid)
            {
                // The assertion expects the square past the end to be free.
                SquareMove orthogonalWordEndSquare = wordEndSquare.OrthogonalSquare;
                Tools.AssertTool.AssertIsTrue(board.IsFree(orthogonalWordEndSquare));
                weight += GetPoundedPlacesToScrabble(board, orthogonalWordEndSquare, true, RetrieveMode.BOTH,
                    "word end", lettersPull, stillHandLetters, odsNum, vocLevel);
            }

            return weight;
        }

        /// <summary>
        /// Only ends placed by this move are considered. For each, the squares beside that letter
        /// across the word's direction, on both sides, are checked for lines where a new word could
        /// be laid parallel.
        /// </summary>
        private static int GetNewParallelPlacesToScrabble(Board board, NewWord newWord, List<char> lettersPull, HandLetters stillHandLetters,
            int odsNum, Utils.VocLevel vocLevel)
        {
            int weight = 0;

            if (board.IsFree(newWord.StartingSquare))
            {
                weight += GetNewPoundedParallelPlacesToScrabble(board, newWord.StartingSquare.OrthogonalSquare,
                    newWord.Word[0], true, true, "start-front parallel", lettersPull, stillHandLetters, odsNum, vocLevel);
                weight += GetNewPoundedParallelPlacesToScrabble(board, newWord.StartingSquare.OrthogonalSquare,
                    newWord.Word[0], false, true, "start-back parallel", lettersPull, stillHandLetters, odsNum, vocLevel);
            }

            if (board.IsFree(newWord.LastSquare))
            {
                weight += GetNewPoundedParallelPlacesToScrabble(board, newWord.LastSquare.OrthogonalSquare,
                    newWord.LastChar, true, false, "end-front parallel", lettersPull, stillHandLetters, odsNum, vocLevel);
                weight += GetNewPoundedParallelPlacesToScrabble(board, newWord.LastSquare.OrthogonalSquare,
                    newWord.LastChar, false, false, "end-back parallel", lettersPull, stillHandLetters, odsNum, vocLevel);
            }

            return weight;
        }

        /// <summary>
        /// If the square beside the letter is free and some single letter there forms a valid cross
        /// word with the new letter, scores long-play room along the line through that square. Word
        /// starts scan only before, word ends only after.
        /// </summary>
        private static int GetNewPoundedParallelPlacesToScrabble(Board board, SquareMove newWordSquare, char wordLetter,
            bool analyzingFront, bool analyzingWordStart, string logId, List<char> lettersPull, HandLetters stillHandLetters,
            int odsNum, Utils.VocLevel vocLevel)
        {
            int weight = 0;

            // The square beside the letter along the crossing direction: before it when
            // analyzingFront, after it otherwise.
            SquareMove parallelWordSquare = analyzingFront ? newWordSquare.PreviousSquare : newWordSquare.NextSquare;
            if (parallelWordSquare.IsValid && board.IsFree(parallelWordSquare))
            {
                // Front: the prefix is the letters before the parallel square and the suffix is
                // the new letter plus the letters after it. Back: the prefix is the letters before
                // the new letter plus the letter, and the suffix is the letters after the parallel
                // square.
                string prefix = GetPrefix(board,
                                       analyzingFront ? parallelWordSquare : newWordSquare) +
                                (!analyzingFront ? wordLetter.ToString() : "");
                string suffix = (analyzingFront ? wordLetter.ToString() : "") +
                                GetSuffix(board,
                                    analyzingFront ? newWordSquare : parallelWordSquare);
                // Includes jokers and pooled letters; at least one fitting letter makes the
                // parallel square usable.
                if (Get1LengthExtensions(prefix, suffix, lettersPull, stillHandLetters, true, true, odsNum, vocLevel).Count > 0)
                {
                    SquareMove parallelWordOrthogonalSquare = parallelWordSquare.OrthogonalSquare;
                    // The line through the parallel square, treated as free at its intersection
                    // (limit 6), scanned only toward the word's outside.
                    weight += GetPoundedPlacesToScrabble(board, parallelWordOrthogonalSquare, true,
                        analyzingWordStart ? RetrieveMode.BEFORE_ONLY : RetrieveMode.AFTER_ONLY, logId, lettersPull, stillHandLetters,
                        odsNum, vocLevel);
                }
            }

            return weight;
        }

        /// <summary>
        /// Collects square types around the square and counts each window of squaresLimit + 1
        /// consecutive squares as a possible long-play place. A window scores 2, 1 or 0 by how many
        /// constrained squares it holds. With 9 types and limit 7 there are 2 windows, at indices
        /// 0–7 and 1–8.
        /// </summary>
        private static int GetPoundedPlacesToScrabble(Board board, SquareMove orthogonalSquare, bool isIntersectionSquareFree,
            RetrieveMode retrieveMode, string logId, List<char> lettersPull, HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            int weight = 0;

            // 6 when the intersection is free and 7 when it is occupied.
            int squaresLimit = GetSquaresLimit(isIntersectionSquareFree);
            List<FreeSquareType> freeSquareTypesAround = GetFreeSquareTypesAround(board, orthogonalSquare,
                isIntersectionSquareFree, retrieveMode, squaresLimit, lettersPull, stillHandLetters, odsNum, vocLevel);

            // Fewer than limit + 1 squares means no window fits and the weight stays 0.
            if (freeSquareTypesAround.Count > squaresLimit)
            {
                // there are places to scrabble on that word
                for (int i = 0; i < freeSquareTypesAround.Count - squaresLimit; i++)
                {
                    // Window i covers indices i to i + squaresLimit, which stays inside the list
                    // because i runs below Count − squaresLimit.
                    int newPlaceToScrabbleWeight = GetPoundedPlaceToScrabble(i, freeSquareTypesAround, squaresLimit);

                    weight += newPlaceToScrabbleWeight;
                }
            }

            return weight;
        }

        private static int GetSquaresLimit(bool isIntersectionSquareFree)
        {
            return isIntersectionSquareFree ? 7 - 1 : 7;
        }

        /// <summary>
        /// Returns the before-squares (outermost first), then INTERSECTION, then the after-squares.
        /// An occupied neighbour directly beside the square on either side makes it return an empty
        /// list, so the weight is 0.
        /// </summary>
        private static List<FreeSquareType> GetFreeSquareTypesAround(Board board, SquareMove orthogonalSquare,
            bool isIntersectionSquareFree, RetrieveMode retrieveMode, int squaresLimit, List<char> lettersPull,
            HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            SquareMove aroundWordFrontSquare = orthogonalSquare.PreviousSquare;
            SquareMove aroundWordBackSquare = orthogonalSquare.NextSquare;

            List<FreeSquareType> freeSquareTypesAround = new List<FreeSquareType>();

            // A board edge counts like a free neighbour.
            if ((!aroundWordFrontSquare.IsValid || board.IsFree(aroundWordFrontSquare)) &&
                (!aroundWordBackSquare.IsValid || board.IsFree(aroundWordBackSquare)))
            {
                // The intersection is added even when only one side is scanned, so window counts
                // always include it.
                if (retrieveMode == RetrieveMode.BEFORE_ONLY || retrieveMode == RetrieveMode.BOTH)
                    freeSquareTypesAround.AddRange(GetFreeSquaresBeforeOrAfter(board, true, squaresLimit, orthogonalSquare,
                        lettersPull, stillHandLetters, odsNum, vocLevel));

                freeSquareTypesAround.Add(FreeSquareType.INTERSECTION);

                if (retrieveMode == RetrieveMode.AFTER_ONLY || retrieveMode == RetrieveMode.BOTH)
                    freeSquareTypesAround.AddRange(GetFreeSquaresBeforeOrAfter(board, false, squaresLimit, orthogonalSquare,
                        lettersPull, stillHandLetters, odsNum, vocLevel));
            }

            return freeSquareTypesAround;
        }

        /// <summary>
        /// Counts CONSTRAINED squares in the window, stopping at 2. The weight is 2 minus that
        /// count: a window with one constrained square scores 1, and two or more score 0.
        /// </summary>
        private static int GetPoundedPlaceToScrabble(int startSquareIndex, IReadOnlyList<FreeSquareType> freeSquareTypes, int squaresLimit)
        {
            int nbConstrainedLetters = 0;
            // The bound is inclusive, so a window spans squaresLimit + 1 entries.
            for (int i = startSquareIndex; i <= startSquareIndex + squaresLimit && nbConstrainedLetters < 2; i++)
                if (freeSquareTypes[i] == FreeSquareType.CONSTRAINED)
                    nbConstrainedLetters++;

            int newPlaceToScrabbleWeight = 2 - nbConstrainedLetters;
            return newPlaceToScrabbleWeight;
        }

        /// <summary>
        /// Walks outward one square at a time, at most squaresLimit squares. It classifies each
        /// square as FREE (no cross letters) or CONSTRAINED (cross letters with a fitting letter).
        /// A cross position where nothing fits ends the run. Before-squares are inserted at the
        /// front so the list reads from outermost inward.
        /// </summary>
        private static IEnumerable<FreeSquareType> GetFreeSquaresBeforeOrAfter(Board board, bool retrieveBefore, int squaresLimit,
            SquareMove orthogonalSquare, List<char> lettersPull, HandLetters stillHandLetters, int odsNum, Utils.VocLevel vocLevel)
        {
            List<FreeSquareType> freeSquareTypes = new List<FreeSquareType>();

            SquareMove aroundWordBeforeOrAfterSquare = retrieveBefore ? orthogonalSquare.PreviousSquare : orthogonalSquare.NextSquare;
            while (aroundWordBeforeOrAfterSquare.IsValid)
            {
                // An occupied square ends the run and drops the last square added, which touches
                // that letter and would join it.
                if (!board.IsFree(aroundWordBeforeOrAfterSquare))
                {
                    // The occupied test comes before the length limit, so a letter just beyond a
                    // full run still drops its outermost entry.
                    if (freeSquareTypes.Count > 0)
                    {
                        freeSquareTypes.RemoveAt(retrieveBefore ? 0 : freeSquareTypes.Count - 1);
                    }

                    break;
                }

                // Stops once squaresLimit squares are collected.
                if (freeSquareTypes.Count >= squaresLimit)
                    break;

                // Cross neighbours are read along the crossing direction of this square.
                SquareMove orthogonalAroundWordBeforeOrAfterSquare = aroundWordBeforeOrAfterSquare.OrthogonalSquare;
                string prefix = GetPrefix(board, orthogonalAroundWordBeforeOrAfterSquare);
                string suffix = GetSuffix(board, orthogonalAroundWordBeforeOrAfterSquare);
                if (prefix.Length > 0 || suffix.Length > 0)
                {
                    // Pooled letters with jokers; if no letter fits, the square is a dead end and
                    // the run stops there.
                    if (Get1LengthExtensions(prefix, suffix, lettersPull, stillHandLetters, true, true, odsNum, vocLevel).Count == 0)
                    {
                        break;
                    }

                    if (retrieveBefore)
                        freeSquareTypes.Insert(0, FreeSquareType.CONSTRAINED);
                    else
                        freeSquareTypes.Add(FreeSquareType.CONSTRAINED);
                }
                else
                {
                    // No letters beside it across the line, so any letter may go there.
                    if (retrieveBefore)
                        freeSquareTypes.Insert(0, FreeSquareType.FREE);
                    else
                        freeSquareTypes.Add(FreeSquareType.FREE);
                }

                if (retrieveBefore)
                    aroundWordBeforeOrAfterSquare.GoBack();
                else
                    aroundWordBeforeOrAfterSquare.GoNext();
            }

            return freeSquareTypes;
        }

        /// <summary>
        /// Collects the letters just before the square along its direction, nearest letter last. An
        /// empty string means the preceding square is free or off the board. Each BoardLetter is
        /// concatenated through its string conversion.
        /// </summary>
        private static string GetPrefix(Board board, SquareMove baseSquare)
        {
            SquareMove squareMove = new SquareMove(baseSquare);
            string prefix = "";
            do
            {
                squareMove.GoBack();
                // The same test ends the loop, so the walk stops at the first free or invalid
                // square.
                if (squareMove.IsValid && !board.IsFree(squareMove))
                    prefix = board.GetBoardLetter(squareMove) + prefix;
            } while (squareMove.IsValid && !board.IsFree(squareMove));

            return prefix;
        }

        /// <summary>
        /// The mirror of GetPrefix: the letters just after the square, nearest first.
        /// </summary>
        private static string GetSuffix(Board board, SquareMove baseSquare)
        {
            SquareMove squareMove = new SquareMove(baseSquare);
            string suffix = "";
            do
            {
                squareMove.GoNext();
                if (squareMove.IsValid && !board.IsFree(squareMove))
                    suffix = suffix + board.GetBoardLetter(squareMove);
            } while (squareMove.IsValid && !board.IsFree(squareMove));

            return suffix;
        }

        /// <summary>
        /// The base is 50 for front and 25 for back. Only the first bonus found, in the order
        /// double letter, triple letter, double word, triple word, adds to it. A front set with
        /// triple letter and double word gives 50 + 100 = 150; the double word is ignored.
        /// </summary>
        private static int Get1LengthWordWeight(bool isFrontExtension, ISet<Points.BoardCaseBonus> boardCaseBonuses)
        {
            int wordWeight = isFrontExtension ? 50 : 25;
            if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_LETTER))
            {
                wordWeight += isFrontExtension ? 50 : 25;
            }
            else if (boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_LETTER))
            {
                wordWeight += isFrontExtension ? 100 : 50;
            }
            else if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_WORD))
            {
                wordWeight += 150;
            }
            else if (boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_WORD))
            {
                wordWeight += 200;
            }

            return wordWeight;
        }

        /// <summary>
        /// Length 1 defers to Get1LengthWordWeight. Lengths 2 to 7 use fixed values that are higher
        /// when a double- or triple-word bonus was met and slightly higher for front extensions.
        /// ComputeExtensionsWeight only asks for lengths 1 to 3.
        /// </summary>
        private static int GetXLengthWordWeight(bool isFrontExtension, int extensionLettersNumber, ISet<Points.BoardCaseBonus> boardCaseBonuses)
        {
            int wordWeight = 0;

            switch (extensionLettersNumber)
            {
                case 1:
                {
                    wordWeight += Get1LengthWordWeight(isFrontExtension, boardCaseBonuses);
                    break;
                }
                case 2:
                {
                    // Lengths 2 and 3 share the same values: 32 or 30 with a word bonus, 10 or 8
                    // without.
                    if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_WORD) ||
                        boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_WORD))
                    {
                        wordWeight += isFrontExtension ? 32 : 30;
                    }
                    else
                    {
                        wordWeight += isFrontExtension ? 10 : 8;
                    }

                    break;
                }
                case 3:
                {
                    if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_WORD) ||
                        boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_WORD))
                    {
                        wordWeight += isFrontExtension ? 32 : 30;
                    }
                    else
                    {
                        wordWeight += isFrontExtension ? 10 : 8;
                    }

                    break;
                }
                case 4:
                {
                    if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_WORD) ||
                        boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_WORD))
                    {
                        wordWeight += isFrontExtension ? 22 : 20;
                    }
                    else
                    {
                        wordWeight += isFrontExtension ? 7 : 5;
                    }

                    break;
                }
                case 5:
                {
                    if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_WORD) ||
                        boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_WORD))
                    {
                        wordWeight += isFrontExtension ? 12 : 10;
                    }
                    else
                    {
                        wordWeight += isFrontExtension ? 5 : 3;
                    }

                    break;
                }
                case 6:
                {
                    if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_WORD) ||
                        boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_WORD))
                    {
                        wordWeight += isFrontExtension ? 6 : 4;
                    }
                    else
                    {
                        wordWeight += isFrontExtension ? 4 : 2;
                    }

                    break;
                }
                case 7:
                {
                    if (boardCaseBonuses.Contains(Points.BoardCaseBonus.DOUBLE_WORD) ||
                        boardCaseBonuses.Contains(Points.BoardCaseBonus.TRIPLE_WORD))
                    {
                        wordWeight += isFrontExtension ? 4 : 2;
                    }
                    else
                    {
                        wordWeight += isFrontExtension ? 3 : 1;
                    }

                    break;
                }
                // Any length outside 1 to 7 triggers the assertion and weighs 0.
                default:
                {
                    Tools.AssertTool.ShouldNotBeCalled();
                    break;
                }
            }

            return wordWeight;
        }

        /// <summary>
        /// Returns each distinct extensionLettersNumber-letter extension the pooled pull and hand
        /// letters can supply, with ' ' jokers filling gaps. Each extension maps to 1. Front
        /// candidates come from the cache keyed by word; back candidates are fetched every time.
        /// </summary>
        private static Dictionary<string, int> GetXLengthExtensions(string word, int extensionLettersNumber,
            IReadOnlyCollection<char> lettersPull, HandLetters stillHandLetters, bool isFrontExtension,
            IDictionary<string, IEnumerable<string>> storedExtensionsMap, int odsNum, Utils.VocLevel vocLevel)
        {
            Dictionary<string, int> resultLettersExtensions = new Dictionary<string, int>();

            IEnumerable<string> possibleWords;
            if (isFrontExtension)
            {
                Tools.AssertTool.AssertNotNull(storedExtensionsMap);
                // The first lookup for a word fills the cache, and later tied words with the same
                // word string reuse it.
                if (!storedExtensionsMap.TryGetValue(word, out possibleWords))
                {
                    possibleWords = WordsList.GetPossibleWordsFrontExtended(word,
                        extensionLettersNumber, odsNum, vocLevel);
                    storedExtensionsMap[word] = possibleWords;
                }
            }
            else
            {
                possibleWords = WordsList.GetPossibleWordsBackExtended(word,
                    extensionLettersNumber, odsNum, vocLevel);
            }

            // The pool is rebuilt for every candidate so letters consumed by one candidate are
            // available to the next.
            foreach (string possibleWord in possibleWords)
            {
                List<char> overallLettersPull = new List<char>(lettersPull);
                foreach (char? c in stillHandLetters.LettersTable)
                    if (c != null)
                        overallLettersPull.Add(c.Value);

                bool canUseOverallLettersPull = true;
                // Front extensions consume the candidate's first letters; back extensions consume
                // its last letters, from the end backward.
                if (isFrontExtension)
                    for (int charIndex = 0; charIndex < extensionLettersNumber && canUseOverallLettersPull; charIndex++)
                        canUseOverallLettersPull = UpdateOverallLettersPull(possibleWord, charIndex, overallLettersPull);
                else
                    for (int charIndex = possibleWord.Length - 1;
                         charIndex > possibleWord.Length - 1 - extensionLettersNumber && canUseOverallLettersPull; charIndex--)
                        canUseOverallLettersPull = UpdateOverallLettersPull(possibleWord, charIndex, overallLettersPull);

                // For word "ANT" with extension 2 and candidate "PLANT": P comes from the pool, L
                // is missing and a ' ' joker covers it, so "PL" is recorded.
                if (canUseOverallLettersPull)
                {
                    string wordExtension =
                        Tools.TextTool.Substring(possibleWord, isFrontExtension ? 0 : possibleWord.Length - extensionLettersNumber,
                            isFrontExtension ? extensionLettersNumber : possibleWord.Length);
                    // Extensions are keys, so two candidates sharing the same letters are counted
                    // once.
                    resultLettersExtensions[wordExtension] = 1;
                }
            }

            return resultLettersExtensions;
        }

        /// <summary>
        /// Takes the needed letter from the pool, or else a ' ' joker; returns false when neither
        /// is there. List.Remove takes out one occurrence.
        /// </summary>
        private static bool UpdateOverallLettersPull(string possibleWord, int charIndex, List<char> overallLettersPull)
        {
            char c = possibleWord[charIndex];
            if (overallLettersPull.Contains(c))
            {
                overallLettersPull.Remove(c);
            }
            else if (overallLettersPull.Contains(' '))
            {
                overallLettersPull.Remove(' ');
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Front puts the word in the suffix so the letter goes before it; back puts it in the
        /// prefix so the letter goes after it.
        /// </summary>
        private static Dictionary<string, int> Get1LengthExtensions(bool isFrontExtension, string word, List<char> lettersPull,
            HandLetters stillHandLetters, bool includingJokers, bool getAllLettersPullExtensions, int odsNum, Utils.VocLevel vocLevel)
        {
            return Get1LengthExtensions(isFrontExtension ? "" : word, isFrontExtension ? word : "", lettersPull, stillHandLetters,
                includingJokers,
                getAllLettersPullExtensions, odsNum, vocLevel);
        }

        /// <summary>
        /// Fills both maps and returns the pooled one or the hand-only one.
        /// </summary>
        private static Dictionary<string, int> Get1LengthExtensions(string prefix, string suffix, List<char> lettersPull,
            HandLetters stillHandLetters, bool includingJokers, bool getAllLettersPullExtensions, int odsNum, Utils.VocLevel vocLevel)
        {
            var stillLetters1LengthExtensions = new Dictionary<string, int>();
            var allLetters1LengthExtensions = new Dictionary<string, int>();

            Fill1LengthExtensions(prefix, suffix, lettersPull, stillHandLetters, includingJokers,
                allLetters1LengthExtensions, stillLetters1LengthExtensions, null, odsNum, vocLevel);

            return getAllLettersPullExtensions ? allLetters1LengthExtensions : stillLetters1LengthExtensions;
        }

        /// <summary>
        /// Same front/back split as the Get1LengthExtensions wrapper, forwarding the cache.
        /// </summary>
        private static void Fill1LengthExtensions(bool isFrontExtension, string word, List<char> lettersPull, HandLetters stillHandLetters,
            bool includingJokers, IDictionary<string, int> allLetters1LengthExtensions,
            IDictionary<string, int> stillLetters1LengthExtensions, IDictionary<string, IEnumerable<string>> frontExtensionsMap, int odsNum, Utils.VocLevel vocLevel)
        {
            Fill1LengthExtensions(isFrontExtension ? "" : word, isFrontExtension ? word : "", lettersPull, stillHandLetters,
                includingJokers,
                allLetters1LengthExtensions, stillLetters1LengthExtensions, frontExtensionsMap, odsNum, vocLevel);
        }

        /// <summary>
        /// Each candidate word's letter at index prefix.Length is the letter that fits in the slot.
        /// It records how many copies the hand holds (still) and how many the hand plus pull hold
        /// (overall), adding ' ' jokers when includingJokers is set. Letters with zero copies are
        /// not recorded.
        /// </summary>
        private static void Fill1LengthExtensions(string prefix, string suffix, IReadOnlyCollection<char> lettersPull,
            HandLetters stillHandLetters, bool includingJokers, IDictionary<string, int> out1LengthAllLettersExtensions,
            IDictionary<string, int> out1LengthStillLettersExtensions, IDictionary<string, IEnumerable<string>> frontExtensionsMap, int odsNum,
            Utils.VocLevel vocLevel)
        {
            IEnumerable<string> possibleWords;
            // The cache key is prefix + suffix; only front lookups pass a map.
            if (frontExtensionsMap != null && frontExtensionsMap.ContainsKey(prefix + suffix))
            {
                possibleWords = frontExtensionsMap[prefix + suffix];
            }
            else
            {
                possibleWords = WordsList.GetPossibleWords(prefix, suffix, odsNum, vocLevel);

                if (frontExtensionsMap != null)
                    frontExtensionsMap[prefix + suffix] = possibleWords;   
            }

            int prefixLength = prefix.Length;
            foreach (string possibleWord in possibleWords)
            {
                // With the hand holding 1 E and 1 joker, the pull 2 E and jokers included: the
                // still count is 1 + 1 = 2 and the overall count is 2 + 2 = 4.
                char? letter = possibleWord[prefixLength];

                //on ajoute cette lettre aux extensions du prefix
                int stillLetterRepetition = stillHandLetters.GetNumberOf(letter)
                                            + (includingJokers ? stillHandLetters.GetNumberOf(' ') : 0);

                int overallLetterRepetition = stillLetterRepetition
                                              + lettersPull.Count(c => c == letter)
                                              + (includingJokers ? lettersPull.Count(c => c == ' ') : 0);

                // The same letter from several candidates gets the same count, so overwriting is
                // harmless.
                if (stillLetterRepetition > 0)
                    out1LengthStillLettersExtensions[letter.ToString()] = stillLetterRepetition;

                if (overallLetterRepetition > 0)
                    out1LengthAllLettersExtensions[letter.ToString()] = overallLetterRepetition;
            }
        }

        /// <summary>
        /// Returns −100000 as soon as a joker's letter is missing from the pull. Otherwise it
        /// returns −10 times the points of the last replacement letter, overwritten on each pass
        /// rather than summed. A word without jokers weighs 0.
        /// </summary>
        private static int GetJokerWordWeight(NewWord newWord, List<char> lettersPull)
        {
            List<char> jokerReplacementLetters = newWord.JokerReplacementLetters;

            int weight = 0;
            foreach (char c in jokerReplacementLetters)
            {
                if (!lettersPull.Contains(c))
                {
                    weight = -100000;
                    break;
                }

                // For replacements E then K, both in the pull, the result is −10 × the points of
                // K.
                weight = -Points.GetLetterPoints(c) * 10;
            }

            return weight;
        }

        public List<NewWord> GetIsoWords()
        {
            // Keeps list order. After SortSolutions this yields the top-score entries, including a
            // sole top with int.MaxValue. Entries added with weight 0 and not yet sorted are
            // included too.
            return this.Where(solution => solution.Weight != int.MinValue).Select(solution => solution.NewWord).ToList();
        }
    }
}
