/*
 * Models a player's rack as a fixed-size array of nullable slots, where null is an empty slot and
 * a space character is a joker. Query members read that array, and mutators fill, clear or shift
 * individual slots. Draw logic pulls tiles from BaseLettersPull and retries until the hand meets
 * vowel and consonant rules chosen by howManyLetterTypeNeeded and checked by IsHandValid.
 * GenerateNewHand works on a copy of the caller's hand, runs GenerateRandomHand repeatedly, and
 * checks each result against a vocabulary level through a best-move search. Only at the end does
 * it write the accepted copy back into the caller's hand with Apply.
 */
using System.Linq;

namespace Board
{
    using Game;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Tools;
    using Utils;

    [Serializable]
    public sealed class HandLetters
    {
        /// <summary>
        /// Leaves LettersTable null until it is assigned, for example through the JSON "letters"
        /// property; every member that reads the table needs it set first.
        /// </summary>
        public HandLetters() { }

        public HandLetters(int size) : this()
        {
            // All slots start as null, so a new hand is empty, with a capacity of size.
            LettersTable = new char?[size];
        }

        public HandLetters(HandLetters handLetters) : this()
        {
            // Apply gives this hand its own array, so later changes to either hand do not affect
            // the other's slots.
            Apply(handLetters);
        }

        /// <summary>
        /// Places the string's characters in slots 0, 1, 2 and so on, in order. A string longer
        /// than overallSize fails with an index error on the array.
        /// </summary>
        public HandLetters(string handStr, int overallSize) : this(overallSize)
        {
            for (var i = 0; i < handStr.Length; i++)
            {
                ReplaceLetterAt(i, handStr[i]);
            }
        }

        [JsonIgnore]
        public int MaxLettersNumber
        {
            get { return LettersTable.Length; }
        }

        [JsonProperty("letters")]
        public char?[] LettersTable { get; set; }

        /// <summary>
        /// Yields the non-empty slots in slot order and skips the holes.
        /// </summary>
        public IEnumerable<char> GetEnumerableLetters
        {
            get { return LettersTable.Where(letter => letter != null).Select(letter => letter.Value); }
        }

        /// <summary>
        /// Builds a new letter-to-count map on each read. For example, slots [A, A, null, B, ' ']
        /// give {A:2, B:1, ' ':1}. HandSparseArrayToHandLetters turns such a map back into a hand.
        /// </summary>
        [JsonIgnore]
        public Dictionary<char, int> NewHandTable
        {
            get
            {
                var letterMap = new Dictionary<char, int>();
                foreach (var letter in LettersTable)
                {
                    if (letter == null)
                    {
                        continue;
                    }
                    var currentInt = letter.Value;
                    if (letterMap.ContainsKey(currentInt))
                    {
                        letterMap[currentInt] += 1;
                    }
                    else
                    {
                        letterMap.Add(currentInt, 1);
                    }
                }
                return letterMap;
            }
        }

        [JsonIgnore]
        public int LettersNumber
        {
            get
            {
                return LettersTable.Count(character => character != null);
            }
        }

        [JsonIgnore]
        public bool IsEmpty
        {
            get { return LettersNumber == 0; }
        }

        [JsonIgnore]
        public int JokersNumber
        {
            get { return GetNumberOf(' '); }
        }

        [JsonIgnore]
        public string HandLettersStringQuestionMark
        {
            get { return ToString().Replace(' ', '?'); }
        }

        [JsonIgnore]
        public string AlphaSortedHandLettersStringQuestionMark
        {
            // Sorting by char code puts the space before every letter, so jokers come first here
            // as '?'. SortAlphabetically puts them last instead.
            get { return new string(ToString().OrderBy(c => c).ToArray()).Replace(' ', '?'); }
        }

        [JsonIgnore]
        public int LastLetterIndex
        {
            // Scans from the last slot down and returns -1 when every slot is empty.
            get
            {
                for (var index = MaxLettersNumber - 1; index >= 0; index--)
                {
                    if (GetLetterAt(index).HasValue)
                    {
                        return index;
                    }
                }

                return -1;
            }
        }

        [JsonIgnore]
        public int HandPoints
        {
            get
            {
                var result = 0;
                foreach (var letter in LettersTable)
                {
                    if (letter != null)
                    {
                        // Only filled slots count toward the total, and each letter's value comes
                        // from Points.
                        result += Points.GetLetterPoints((char) letter);
                    }
                }

                return result;
            }
        }

        public bool IsFull
        {
            get { return LettersNumber == MaxLettersNumber; }
        }

        /// <summary>
        /// Shifts the run of letters that starts at letterIndex one slot to the right until it
        /// reaches a hole or the last slot, then writes the letter at letterIndex. Example: [A, B,
        /// null, C] with X at 0 moves B into slot 2 and A into slot 1, giving [X, A, B, C].
        /// </summary>
        private void InsertLetterAt(int letterIndex, char letter)
        {
            var currentIndex = letterIndex;
            var currentLetter = GetLetterAt(currentIndex);
            while (currentLetter != null && currentIndex < (MaxLettersNumber - 1))
            {
                var actualLetter = currentLetter;
                currentIndex++;
                currentLetter = GetLetterAt(currentIndex);
                ReplaceLetterAt(currentIndex, (char) actualLetter);
            }
            ReplaceLetterAt(letterIndex, letter);
        }

        /// <summary>
        /// Fills the first empty slot. When the hand is full nothing changes and no error is
        /// raised.
        /// </summary>
        public void AddLetter(char letter)
        {
            for (var index = 0; index < MaxLettersNumber; index++)
            {
                if (GetLetterAt(index) == null)
                {
                    ReplaceLetterAt(index, letter);
                    break;
                }
            }
        }

        public void AddLetters(IEnumerable<char> stillLetters)
        {
            foreach (var letter in stillLetters)
            {
                AddLetter(letter);
            }
        }

        /// <summary>
        /// MakeRoomAround with a hole index to the right of slot 0 shifts letters right until the
        /// first hole, which frees slot 0 for AddLetter. If slot 0 is already empty, nothing shifts
        /// and AddLetter fills it directly.
        /// </summary>
        public void AddLetterToLeft(char letter)
        {
            MakeRoomAround(0, MaxLettersNumber - 1);
            AddLetter(letter);
        }

        public void ReplaceLetterAt(int index, char letter)
        {
            LettersTable[index] = letter;
        }

        /// <summary>
        /// Concatenates the filled slots in slot order, so holes leave no gap in the string.
        /// </summary>
        public override string ToString()
        {
            return LettersTable.Where(character => character != null).Aggregate("",
                (current, character) => current + character.ToString());
        }

        public void Clear()
        {
            for (var i = 0; i < MaxLettersNumber; i++)
            {
                LettersTable[i] = null;
            }
        }

        public void RemoveAt(int index)
        {
            LettersTable[index] = null;
        }

        /// <summary>
        /// Clears only the first slot that matches, so one call removes one copy of a repeated
        /// letter.
        /// </summary>
        public void Remove(char? letter)
        {
            for (var index = 0; index < MaxLettersNumber; index++)
            {
                if (GetLetterAt(index) != null)
                {
                    if (GetLetterAt(index).Equals(letter))
                    {
                        LettersTable[index] = null;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Two hands are equal only when every slot matches, including the position of each hole.
        /// Use ContainsSameLetters to compare the letters regardless of position.
        /// </summary>
        public override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }
            if (o == null || GetType() != o.GetType())
            {
                return false;
            }

            var hand = (HandLetters) o;

            return LettersTable.SequenceEqual(hand.LettersTable);
        }

        public override int GetHashCode()
        {
            if (LettersTable == null)
            {
                return 0;
            }
            // Combines the slot hashes in order with 17 and 31, so it agrees with the slot-by-slot
            // Equals. An empty nullable slot hashes to 0.
            var hash = 17;
            foreach (var letter in LettersTable)
            {
                hash = hash * 31 + letter.GetHashCode();
            }
            return hash;
        }

        public int GetNumberOf(char? letter)
        {
            return LettersTable.Count(character => character != null && character.Equals(letter));
        }

        /// <summary>
        /// Controls how strictly IsHandValid judges a drawn hand. CANT_REJECT_HAND accepts any
        /// hand. The other two values choose which flag is passed to the LettersHelper vowel and
        /// consonant counts.
        /// </summary>
        enum RejectPossibility
        {
            CAN_REJECT_UGLY_HAND,
            CANT_REJECT_UGLY_HAND,
            CANT_REJECT_HAND
        }

        public enum GenerateHandResult
        {
            LETTERS_REJECTED,
            BAG_EMPTY,
            DEFAULT,
        }

        /// <summary>
        /// Accepts the hand when it holds at least neededOverallLetterTypeNumber consonants and as
        /// many vowels. A need of 0 in a mode other than NO_RULE therefore passes any hand.
        /// </summary>
        private bool IsHandValid(LettersPullMode lettersPullMode, int neededOverallLetterTypeNumber,
            RejectPossibility rejectPossibility)
        {
            if (rejectPossibility == RejectPossibility.CANT_REJECT_HAND)
            {
                return true;
            }

            if (lettersPullMode == LettersPullMode.NO_RULE && neededOverallLetterTypeNumber == 0)
            {
                // With no rule and no letter-type need, the hand is valid only if it holds a 'Y'.
                return Contains('Y');
            }

            // The same flag drives both counts: true for CANT_REJECT_UGLY_HAND, and false for
            // CAN_REJECT_UGLY_HAND.
            var checkUgly = rejectPossibility == RejectPossibility.CANT_REJECT_UGLY_HAND;
            var consonants = LettersHelper.GetConsonantsNumber(LettersTable, checkUgly);
            var vowels = LettersHelper.GetVowelsNumber(LettersTable, checkUgly, checkUgly);
            return consonants >= neededOverallLetterTypeNumber && vowels >= neededOverallLetterTypeNumber;
        }

        public void Shuffle()
        {
            ListTool.Shuffle(LettersTable);
        }

        /// <summary>
        /// Returns the outcome kind and whether any tile was placed. It fills the empty slots from
        /// the pull, and in a joker game it first puts a pulled joker at slot 0. If the hand fails
        /// IsHandValid, the whole hand is cleared and the draw is redone, up to 100 attempts.
        /// </summary>
        private Pair<GenerateHandResult, bool> GenerateRandomHand(LettersPullMode lettersPullMode, Board board, bool isJokerGame)
        {
            var lettersPull = BaseLettersPull.GetLettersPull(board, this);
            // Records whether the bag was empty before drawing, so BAG_EMPTY is reported only when
            // this draw was the one that used up the pull.
            var itIsBagEmpty = lettersPull.Count == 0;
            var letterAdded = false;
            var letterRejected = false;

            if (TrySetDebugHand(board.MovesNumber))
            {
                letterAdded = true;
            }
            else if (!itIsBagEmpty)
            {
                // Rejections are not reported on the first round, for an empty hand, or in a joker
                // game when the joker is the only letter left in the hand.
                var firstRoundOrHandEmpty = board.FirstRound || IsEmpty ||
                                            isJokerGame && LettersNumber == 1 && ContainsJoker();
                var letterTypeNeeded = howManyLetterTypeNeeded(board, lettersPullMode, isJokerGame);
                var neededOverallLetterTypeNumber = letterTypeNeeded.first;
                var rejectPossibility = letterTypeNeeded.second;
                var allowJokers = letterTypeNeeded.third;
                bool isHandValid;
                var numberOfTryForHand = 0;
                do
                {
                    // Re-reads the pull on each attempt because the previous attempt's Clear
                    // changed this hand's contents.
                    lettersPull = BaseLettersPull.GetLettersPull(board, this);
                    var lettersToPull = MaxLettersNumber - LettersNumber;


                    // A joker game gives the hand a joker first, when it lacks one and the pull
                    // has one. Slot 0 is taken by shifting the existing letters right, and one
                    // draw fewer remains.
                    if (isJokerGame && !ContainsJoker() &&
                        lettersPull.Contains(' '))
                    {
                        letterAdded = true;
                        InsertLetterAt(0, ' ');
                        lettersPull.Remove(' ');
                        lettersToPull--;
                    }
                    for (var i = 0; i < lettersToPull && lettersPull.Count > 0; i++)
                    {
                        var letter = LettersHelper.GetRandomTile(lettersPull, allowJokers, new List<char>());
                        if (letter != null)
                        {
                            AddLetter((char) letter);
                            letterAdded = true;
                        }
                    }
                    isHandValid = IsHandValid(lettersPullMode, neededOverallLetterTypeNumber, rejectPossibility);
                    numberOfTryForHand++;
                    if (!isHandValid)
                    {
                        // Clear empties every slot, including letters kept from earlier moves, so
                        // the next attempt refills the entire hand.
                        Clear();
                        if (!firstRoundOrHandEmpty)
                        {
                            letterRejected = true;
                        }
                    }
                } while (!isHandValid && numberOfTryForHand < 100);
            }

            var result = GenerateHandResult.DEFAULT;
            // LETTERS_REJECTED takes priority over BAG_EMPTY when both conditions hold.
            if (letterRejected)
            {
                result = GenerateHandResult.LETTERS_REJECTED;
            }
            else if (!itIsBagEmpty && lettersPull.Count == 0)
            {
                result = GenerateHandResult.BAG_EMPTY;
            }
            return new Pair<GenerateHandResult, bool>(result, letterAdded);
        }

        /// <summary>
        /// Draws straight into this hand without any validity check or retry. Unlike
        /// GenerateRandomHand, it uses the lettersPull list it is given and the caller's
        /// excludedLetters.
        /// </summary>
        public void GenerateRandomClassicHand(List<char> lettersPull, bool isJokerGame, IEnumerable<char> excludedLetters)
        {
            if (!TrySetDebugHand())
            {
                // Jokers may come from the random draw only in a non-joker game. In a joker game,
                // a joker enters only through the slot-0 step below.
                var allowJokers = !isJokerGame;
                var lettersToPull = MaxLettersNumber - LettersNumber;
                if (isJokerGame && !ContainsJoker() && lettersPull.Contains(' '))
                {
                    InsertLetterAt(0, ' ');
                    lettersPull.Remove(' ');
                    lettersToPull--;
                }
                excludedLetters = AdjustExcludedLetters(lettersPull, excludedLetters);
                for (var i = 0; i < lettersToPull && lettersPull.Count > 0; i++)
                {
                    var letter = LettersHelper.GetRandomTile(lettersPull, allowJokers, excludedLetters);
                    if (letter != null)
                    {
                        AddLetter((char)letter);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the exclusions unchanged if the pull still has a letter outside them. If
        /// excluding would leave nothing to draw, it returns an empty list so that no letter is
        /// excluded. Example: pull [A, E] with exclusions [A, E] gives no exclusions.
        /// </summary>
        private IEnumerable<char> AdjustExcludedLetters(IEnumerable<char> lettersPull, IEnumerable<char> excludedLetters)
        {
            var lettersPullClone = new List<char>(lettersPull);
            foreach(var excludedLetter in excludedLetters)
            {
                lettersPullClone.Remove(excludedLetter);
            }
            return lettersPullClone.Any()
                ? excludedLetters 
                : new List<char>();
        }

        /// <summary>
        /// When debugHand is non-empty, the hand is cleared and refilled from that string, and the
        /// method returns true so that the caller skips the random draw.
        /// </summary>
        private bool TrySetDebugHand(int movesNumber = -1)
        {
            string debugHand = "";
            if (debugHand.Length > 0)
            {
                Clear();
            }
            foreach (var letter in debugHand)
            {
                AddLetter(letter);
            }
            return debugHand.Length > 0;
        }

        /// <summary>
        /// Chooses, from the letters in the pull, the minimum consonant and vowel count for a
        /// DUPLICATE hand, how strictly to judge it, and whether the draw may hand out jokers. Any
        /// other mode returns a need of 0 with CANT_REJECT_HAND, which accepts any hand.
        /// </summary>
        private Triplet<int, RejectPossibility, bool> howManyLetterTypeNeeded(Board board, LettersPullMode lettersPullMode, bool isJokerGame)
        {
            var lettersPull = BaseLettersPull.GetLettersPull(board);
            var neededOverallLetterTypeNumber = 0;
            var rejectPossibility = RejectPossibility.CANT_REJECT_HAND;
            var allowJokers = !isJokerGame;
            switch (lettersPullMode)
            {
                case LettersPullMode.DUPLICATE:
                    var needsOneLetterRule = false;
                    // Before move 15, the rule asks for two consonants and two vowels when the
                    // pull can supply them. Counting with the flag off is tried first, then with
                    // it on. Each choice sets a different strictness.
                    if (board.MovesNumber < 15)
                    {
                        if (LettersHelper.GetConsonantsNumber(lettersPull,false) >= 2 && 
                            LettersHelper.GetVowelsNumber(lettersPull, false, false) >= 2)
                        {
                            neededOverallLetterTypeNumber = 2;
                            rejectPossibility = RejectPossibility.CAN_REJECT_UGLY_HAND;
                        }
                        else if (LettersHelper.GetConsonantsNumber(lettersPull, true) >= 2 &&
                                 LettersHelper.GetVowelsNumber(lettersPull, true, true) >= 2)
                        {
                            if (isJokerGame)
                            {
                                // With exactly two jokers in the pull and no consonant or no vowel
                                // counted with the flag off, jokers become drawable so that such a
                                // hand can still be formed.
                                if (lettersPull.Count(x => x == ' ') == 2)
                                {
                                    if (LettersHelper.GetConsonantsNumber(lettersPull, false) == 0 || 
                                        LettersHelper.GetVowelsNumber(lettersPull, false, true) == 0 )
                                    {
                                        allowJokers = true;
                                    }
                                }
                            }
                            neededOverallLetterTypeNumber = 2;
                            rejectPossibility = RejectPossibility.CANT_REJECT_UGLY_HAND;
                        }
                        else
                        {
                            needsOneLetterRule = true;
                        }
                    }
                    else
                    {
                        needsOneLetterRule = true;
                    }
                    // This one-of-each rule applies from move 15 onward, or when the pull cannot
                    // give two of each. If the pull offers only a 'Y', the need drops to 0. If
                    // even that fails, CANT_REJECT_HAND is kept and any hand passes.
                    if (needsOneLetterRule)
                    {
                        if (LettersHelper.GetConsonantsNumber(lettersPull,false) >= 1 && 
                            LettersHelper.GetVowelsNumber(lettersPull, false, false) >= 1)
                        {
                            neededOverallLetterTypeNumber = 1;
                            rejectPossibility = RejectPossibility.CAN_REJECT_UGLY_HAND;
                        }
                        else if (LettersHelper.GetConsonantsNumber(lettersPull, true) >= 1 &&
                                 LettersHelper.GetVowelsNumber(lettersPull, true, true) >= 1)
                        {
                            neededOverallLetterTypeNumber = 1;
                            rejectPossibility = RejectPossibility.CANT_REJECT_UGLY_HAND;
                        }
                        else if (lettersPull.Contains('Y'))
                        {
                            neededOverallLetterTypeNumber = 0;
                            rejectPossibility = RejectPossibility.CANT_REJECT_UGLY_HAND;
                        }
                    }

                    break;
                case LettersPullMode.NO_RULE:
                default:
                    neededOverallLetterTypeNumber = 0;
                    rejectPossibility = RejectPossibility.CANT_REJECT_HAND;
                    allowJokers = !isJokerGame;
                    break;
            }
            return new Triplet<int, RejectPossibility, bool>(neededOverallLetterTypeNumber, rejectPossibility, allowJokers);
        }

        /// <summary>
        /// In DUPLICATE mode, this checks with a hand-size threshold only when the hand has no
        /// joker, or has one joker before move 15. Otherwise, and in every other mode, it returns
        /// true.
        /// </summary>
        public bool CanHandBeValid(int playedMovesNumber, LettersPullMode lettersPullMode, int maxHandLettersNumber)
        {
            switch (lettersPullMode)
            {
                case LettersPullMode.DUPLICATE:
                    if (JokersNumber < 2 && (JokersNumber == 0 || playedMovesNumber < 15))
                    {
                        // Before move 15 the threshold is shifted by jokers minus one. With a
                        // maximum of 7 and move 3, no joker gives 6 and one joker gives 7. From
                        // move 15 on, with no joker, it stays 7.
                        var neededMaxHandLettersNumber = maxHandLettersNumber +
                                                         (playedMovesNumber < 15 ? JokersNumber - 1 : 0);
                        // A hand with fewer letters than the threshold passes at once. Otherwise
                        // both the LettersHelper vowel check and consonant check must succeed.
                        return LettersNumber < neededMaxHandLettersNumber ||
                               LettersHelper.ContainsLessThanXVowels(LettersTable, neededMaxHandLettersNumber, false, true) &&
                               LettersHelper.ContainsLessThanXConsonants(LettersTable, neededMaxHandLettersNumber,
                                   false);
                    }
                    return true;
                case LettersPullMode.NO_RULE:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Each letter in the input clears one matching slot, so a letter listed twice removes two
        /// copies. A letter that is not in the hand is skipped.
        /// </summary>
        public void RemoveLetters(IEnumerable<char> letters)
        {
            foreach (var letter in letters)
            {
                for (var index = 0; index < MaxLettersNumber; index++)
                {
                    if ((GetLetterAt(index) != null) && (GetLetterAt(index).Value == letter))
                    {
                        LettersTable[index] = null;
                        break;
                    }
                }
            }
        }

        public List<int> IndicesOf(char letter)
        {
            var indices = new List<int>();

            for (var index = 0; index < MaxLettersNumber; index++)
            {
                if (GetLetterAt(index) != null)
                {
                    if (GetLetterAt(index).Value == letter)
                    {
                        indices.Add(index);
                    }
                }
            }

            return indices;
        }

        public char? GetLetterAt(int index)
        {
            return LettersTable[index];
        }

        /// <summary>
        /// Tries the indices in the order given and fills the first one that is empty. It returns
        /// false and changes nothing when all of them are occupied.
        /// </summary>
        internal bool AddLetterAtFirstPossiblePlace(IEnumerable<int> indices, char letter)
        {
            foreach (var index in indices)
            {
                if (GetLetterAt(index) == null)
                {
                    ReplaceLetterAt(index, letter);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When slot index is occupied, this finds the nearest hole on the side where
        /// currentHoleIndex lies and slides the letters in between one step toward that hole, which
        /// empties slot index. It returns every slot it changed. Example: [A, B, null, C] with
        /// index 0 and hole index 3 finds the hole at 2 and gives [null, A, B, C] with {2, 1, 0}.
        /// </summary>
        public ISet<int> MakeRoomAround(int index, int currentHoleIndex)
        {
            ISet<int> affectedIndices = new HashSet<int>();
            if (GetLetterAt(index) != null)
            {
                var leftHoleIndex = -1;
                // A hole index equal to index matches neither branch, so nothing moves and an
                // empty set is returned.
                if (currentHoleIndex < index)
                {
                    for (var holeLookupIndex = index - 1; holeLookupIndex >= 0; holeLookupIndex--)
                    {
                        if (GetLetterAt(holeLookupIndex) == null)
                        {
                            leftHoleIndex = holeLookupIndex;
                            break;
                        }
                    }
                }
                else
                {
                    if (currentHoleIndex > index)
                    {
                        for (var holeLookupIndex = index + 1; holeLookupIndex < MaxLettersNumber; holeLookupIndex++)
                        {
                            if (GetLetterAt(holeLookupIndex) == null)
                            {
                                leftHoleIndex = holeLookupIndex;
                                break;
                            }
                        }
                    }
                }


                // When no hole exists on that side, the hand is left as it was.
                if (leftHoleIndex != -1)
                {
                    if (leftHoleIndex < index)
                    {
                        affectedIndices.Add(leftHoleIndex);
                        for (var i = leftHoleIndex; i < index; i++)
                        {
                            if (GetLetterAt(i + 1) != null)
                            {
                                ReplaceLetterAt(i, GetLetterAt(i + 1).Value);
                                RemoveAt(i + 1);
                                affectedIndices.Add(i + 1);
                            }
                        }
                    }
                    else
                    {
                        if (leftHoleIndex > index)
                        {
                            affectedIndices.Add(leftHoleIndex);
                            for (var i = leftHoleIndex; i > index; i--)
                            {
                                if (GetLetterAt(i - 1) != null)
                                {
                                    ReplaceLetterAt(i, GetLetterAt(i - 1).Value);
                                    RemoveAt(i - 1);
                                    affectedIndices.Add(i - 1);
                                }
                            }
                        }
                    }
                }
            }

            return affectedIndices;
        }

        /// <summary>
        /// Returns the letters of newHandLetters that are not matched in this hand, as a multiset
        /// difference where each letter of this hand can match once. Example: this "AB" and new
        /// "ABB" give "B". The result is packed left in a hand of this hand's capacity.
        /// </summary>
        public HandLetters GetNewlyAddedLetters(HandLetters newHandLetters)
        {
            // Removals happen on a copy so that this hand keeps all its letters.
            var hand = new HandLetters(this);
            var newlyAddedLetters = new HandLetters(MaxLettersNumber);
            foreach (var letter in newHandLetters.LettersTable)
            {
                if (letter != null)
                {
                    if (hand.Contains(letter))
                    {
                        hand.Remove(letter.Value);
                    }
                    else
                    {
                        newlyAddedLetters.AddLetter(letter.Value);
                    }
                }
            }
            return newlyAddedLetters;
        }

        /// <summary>
        /// Builds a hand of remainingLetters' capacity. Letters that this hand and remainingLetters
        /// share keep this hand's slot positions, and any other remaining letters fill the first
        /// free slots. Example: this [A, B, C] and remaining "CAD" give [A, D, C].
        /// </summary>
        public HandLetters GetRemainingLettersAtSamePositions(HandLetters remainingLetters)
        {
            var newHand = new HandLetters(remainingLetters);
            var result = new HandLetters(remainingLetters.MaxLettersNumber);
            // Only slots that both hands have are compared, so a smaller remaining hand does not
            // overrun.
            for (var index = 0; index < Math.Min(MaxLettersNumber, result.MaxLettersNumber); index++)
            {
                var letter = GetLetterAt(index);
                if (letter != null)
                {
                    if (newHand.Contains(letter))
                    {
                        result.ReplaceLetterAt(index, letter.Value);
                        newHand.Remove(letter.Value);
                    }
                }
            }
            result.AddLetters(newHand.GetEnumerableLetters);

            return result;
        }

        public bool Contains(char? letter)
        {
            return LettersTable.Any(handLetter => handLetter != null && handLetter.Equals(letter));
        }

        public bool ContainsJoker()
        {
            return Contains(' ');
        }

        public void Apply(HandLetters handLetters)
        {
            // Takes on the source's capacity as well as its slots, and uses a fresh array so the
            // two hands never share storage.
            LettersTable = new char?[handLetters.MaxLettersNumber];
            Array.Copy(handLetters.LettersTable, 0, LettersTable, 0, MaxLettersNumber);
        }

        /// <summary>
        /// Keeps the letter order but closes the holes. For example, [null, A, null, B] becomes [A,
        /// B, null, null].
        /// </summary>
        public void CompactToLeft()
        {
            var compactedHand = new HandLetters(MaxLettersNumber);
            foreach (var letter in LettersTable)
            {
                if (letter != null)
                {
                    compactedHand.AddLetter((char) letter);
                }
            }
            Apply(compactedHand);
        }
        
        private class HandLettersSortComparer : IComparer<char>
        {
            public int Compare(char x, char y)
            {
                // The space is mapped to 1000, above any letter code used here, so jokers sort
                // after the letters.
                var intX = x == ' ' ? 1000 : x;
                var intY = y == ' ' ? 1000 : y;
                return intX.CompareTo(intY);
            }
        }

        /// <summary>
        /// Sorts the letters alphabetically, jokers last, and packs them to the left
        /// </summary>
        public void SortAlphabetically()
        {
            // ToString has already dropped the holes, so rebuilding the hand from the sorted
            // string packs the letters from slot 0.
            var charChain = ToString().ToCharArray();
            Array.Sort(charChain, new HandLettersSortComparer());
            var result = new HandLetters(new string(charChain), MaxLettersNumber);
            Apply(result);
        }


        /// <summary>
        /// Returns a triplet containing, first the type of generation result, second if letters were added, third the vocabulary level used
        /// </summary>
        public static Triplet<GenerateHandResult, bool, VocLevel> GenerateNewHand(string modeIdentifier, HandLetters handLetters, LettersPullMode lettersPullMode, Board board,
            GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel)
        {
            GenerateHandResult generateHandResult;
            var copiedHandLetters = new HandLetters(handLetters);
            // True when the bag holds more letters than are needed to fill the hand up to
            // PulledLettersNumber. Only then can a hand be rejected and redrawn from the original.
            var gameBagIsEmptyAfterTimerPlayed =
                BaseLettersPull.GetLettersPull(board, copiedHandLetters).Count >
                gameSettings.PulledLettersNumber - copiedHandLetters.LettersNumber;
            var isValidHand = true;

            var numberOfPossibilitiesToGenerateValidHand = ComputeNeededHandGenerationNumber(board.MovesNumber, vocLevel);
            bool letterAdded;
            var neededVocLevel = vocLevel;
            do
            {
                if (numberOfPossibilitiesToGenerateValidHand == 1)
                {
                    if (neededVocLevel != VocLevel.ADULT)
                    {
                        neededVocLevel = neededVocLevel + 1;
                        numberOfPossibilitiesToGenerateValidHand = ComputeNeededHandGenerationNumber(board.MovesNumber, neededVocLevel);
                    }
                }
                var generation = copiedHandLetters.GenerateRandomHand(lettersPullMode, board, isJokerGame);
                generateHandResult = generation.first;
                letterAdded = generation.second;
                if (letterAdded)
                {
                    var isTopInVocLevel = DoesTopCorrespondsToVocLevel(copiedHandLetters, board, gameSettings, odsNum, neededVocLevel);
                    if (gameBagIsEmptyAfterTimerPlayed)
                    {
                        // A hand with no solutions returns null, which counts as invalid here. An
                        // invalid hand is reset to the caller's original letters for the next
                        // draw.
                        isValidHand = isTopInVocLevel == true;
                        if (!isValidHand)
                        {
                            copiedHandLetters = new HandLetters(handLetters);
                        }
                    }
                    else
                    {
                        // Without a redraw, the hand is kept, and the level is raised until its
                        // best move matches the level. ADULT is treated as matching, and the loop
                        // stops when no solution is found.
                        while (isTopInVocLevel != null && isTopInVocLevel == false)
                        {
                            neededVocLevel += 1;
                            isTopInVocLevel = neededVocLevel == VocLevel.ADULT ? true : DoesTopCorrespondsToVocLevel(copiedHandLetters, board, gameSettings, odsNum, neededVocLevel);
                        }
                    }
                }
                numberOfPossibilitiesToGenerateValidHand -= 1;
            } while (letterAdded && !isValidHand && numberOfPossibilitiesToGenerateValidHand > 0);
            if (!isValidHand)
            {
                Logger.Log("HAND IS NOT VALID");
            }
            // The result is copied back even when it was logged as invalid, and the level that was
            // finally used is reported.
            handLetters.Apply(copiedHandLetters);
            return new Triplet<GenerateHandResult, bool, VocLevel>(generateHandResult, letterAdded, neededVocLevel);
        }

        /// <summary>
        /// Returns null when the level-restricted search finds no move. Below ADULT, it returns
        /// true only if the best score with that vocabulary is at least the best score with the
        /// ADULT vocabulary and jokers allowed. At ADULT, any move found gives true.
        /// </summary>
        private static bool? DoesTopCorrespondsToVocLevel(HandLetters handLetters, Board board, 
            GameSettings gameSettings, int odsNum, VocLevel vocLevel)
        {
            var allowJokers = vocLevel == VocLevel.ADULT;
            // The search runs on a board copy because UpdateAllCrossChecks changes the cross
            // checks for the chosen level.
            var copiedBoard = new Board(board);
            copiedBoard.UpdateAllCrossChecks(odsNum, vocLevel);
            var firstComputedSolutions = FindWordsHelper.FindBestMoves(copiedBoard, handLetters.NewHandTable,
                gameSettings, allowJokers, odsNum, vocLevel, -1);
            if (firstComputedSolutions.Empty)
            {
                return null;
            }
            if (vocLevel != VocLevel.ADULT)
            {
                var firstBestScore = firstComputedSolutions.GetWordsToSortScore(0).first;
                copiedBoard.UpdateAllCrossChecks(odsNum, VocLevel.ADULT);
                var secondComputedSolutions = FindWordsHelper.FindBestMoves(copiedBoard, handLetters.NewHandTable, gameSettings, true, odsNum, VocLevel.ADULT, firstBestScore);
                // When the ADULT search finds nothing, its score counts as 0, so the restricted
                // best score always passes.
                var secondBestScore = secondComputedSolutions.Empty ? 0 : secondComputedSolutions.GetWordsToSortScore(0).first;
                return firstBestScore >= secondBestScore;
            }
            return true;
        }

        /// <summary>
        /// Sets the draw budget for each level: CHILD gets 100 before move 12, and TEENAGER gets
        /// 100 before move 15. Both get 50 after that, and ADULT gets 10.
        /// </summary>
        private static int ComputeNeededHandGenerationNumber(int movesNumber, VocLevel vocLevel)
        {
            switch (vocLevel)
            {
                case VocLevel.CHILD:
                    if (movesNumber < 12)
                    {
                        return 100;
                    }
                    return 50;
                case VocLevel.TEENAGER:
                    if (movesNumber < 15)
                    {
                        return 100;
                    }
                    return 50;
                case VocLevel.ADULT:
                    return 10;
                default:
                    AssertTool.ShouldNotBeCalled();
                    return 0;
            }
        }

        /// <summary>
        /// Adds each key as many times as its count, in the dictionary's enumeration order. Letters
        /// beyond overallSize are dropped silently because AddLetter ignores a full hand.
        /// </summary>
        public static HandLetters HandSparseArrayToHandLetters(Dictionary<char, int> handLettersTable, int overallSize)
        {
            var handLetters = new HandLetters(overallSize);
            foreach (var key in handLettersTable.Keys)
            {
                for (var index = 0; index < handLettersTable[key]; index++)
                {
                    handLetters.AddLetter(key);
                }
            }
            return handLetters;
        }

        /// <summary>
        /// Compares the letters as sorted strings, so slot positions and holes do not matter. Hands
        /// with different letter counts are unequal immediately.
        /// </summary>
        public bool ContainsSameLetters(HandLetters handLetters)
        {
            if (LettersNumber == handLetters.LettersNumber)
            {
                var thisCopy = new HandLetters(this);
                var otherCopy = new HandLetters(handLetters);
                var thisSortedStr = thisCopy.LettersTable.Where(letter => (letter != null)).Select(letter => (char)letter).ToList();
                var otherSortedStr = otherCopy.LettersTable.Where(letter => (letter != null)).Select(letter => (char)letter).ToList();
                thisSortedStr.Sort();
                otherSortedStr.Sort();
                var thisStr = string.Join("", thisSortedStr);
                var otherStr = string.Join("", otherSortedStr);
                return thisStr.Equals(otherStr);
            }
            
            return false;
        }
    }
}
