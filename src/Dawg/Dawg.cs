/*
 * Answers word queries over a word graph packed into an int array. Each int holds a character code
 * in its low 8 bits, a can-end-here flag in bit 8, a last-sibling flag in bit 9, and the index of
 * its first child from bit 10 up; siblings sit in consecutive slots. Contains follows one child
 * per character from the root. Subwords runs a depth-first search with an explicit stack of
 * StackEntry states, each holding a node, the unspent rack letters, the word so far, a position in
 * the tokens from processPattern, and the indexes a rack wildcard filled. Each popped state is
 * tested against its pattern token, then AddCandidates or AddCandidatesFromLetters pushes the
 * children to try next.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Dawg {
    public sealed class Dawg {
        /// <summary>
        /// '?' is a wildcard both in the rack, where it pays for any one letter, and in a pattern.
        /// </summary>
        private const char QuestionMark = '?';
        /// <summary>
        /// '$' at a pattern's start or end anchors it; processPattern turns it into the token
        /// letters 0 and -1.
        /// </summary>
        private const char PatternSubstringEnd = '$';

        /// <summary>
        /// Matches searches the whole string, so a single letter or '?' anywhere is enough for
        /// LettersValid to succeed.
        /// </summary>
        private static readonly Regex LettersRegex = new Regex("[A-Za-z?]+", RegexOptions.Compiled);
        private static readonly Regex PatternRegex = new Regex("\\$?[A-Z?]*\\$?", RegexOptions.Compiled);

        /// <summary>
        /// The array is cloned, so later changes to the caller's array do not alter the graph; each
        /// int must follow the encoding read by GetChar, CanTerminate, IsLastChild and
        /// GetFirstChildIndex.
        /// </summary>
        public Dawg(int[] ints) {
            Nodes = (int[])ints.Clone();
        }

        private int[] Nodes { get; }

        /// <summary>
        /// This is the encoded int of the root, not an index; Subwords and Contains start their
        /// walks from it.
        /// </summary>
        public int Root {
            get { return Nodes[0]; }
        }

        /// <summary>
        /// Returns the distinct words in the graph that can be spelled from the rack and fit the
        /// pattern, or null when validation fails (for example, letters shorter than two
        /// characters). Letters are upper-cased but pattern characters are compared as given. A
        /// word is reported when its last node can terminate, and the HashSet collapses paths that
        /// spell the same string.
        /// </summary>
        public IEnumerable<string> Subwords(string letters, string pattern) {
            if (!LettersValid(letters))
                return null;
            if (!PatternValid(pattern))
                return null;

            var tokens = processPattern(pattern);
            var patternLength = tokens.Count;
            var ownSubwords = new HashSet<string>();

            var stack = new Stack<StackEntry>();
            // The first state sits on the root with the whole rack and an empty word; StackEntry
            // clones the rack, so each state owns its copy.
            stack.Push(new StackEntry(Nodes[0], letters.ToUpper().ToCharArray(), "", 0));
            while (stack.Count > 0) {
                var candidate = stack.Pop();
                var patternIndex = candidate.patternIndex;
                var chars = candidate.chars;
                var node = candidate.node;
                var nodeValue = GetChar(node);

                // While tokens remain, the popped node is tested against the current token;
                // otherwise it is treated as a free rack letter in the last branch.
                if (patternIndex < patternLength) {
                    var patternToken = tokens[patternIndex];
                    // Required tokens come from the pattern, so a matching node adds its letter
                    // without spending a rack letter.
                    if (patternToken.required) {
                        var subWord = new StringBuilder(candidate.subword.Length + 1).Append(candidate.subword);
                        IList<int> wildcardPositions = candidate.wildcardPositions;
                        switch (patternToken.letter) {
                            // -1 is the trailing '$': AddCandidates pushed this same node again,
                            // so the word ends here only if the node can terminate, and nothing
                            // may follow.
                            case -1:
                                if (CanTerminate(node))
                                    ownSubwords.Add(candidate.subword);
                                continue;
                            // A '?' inside the pattern accepts the node's letter when the rack
                            // holds that letter or a '?', but removes neither; when only a rack
                            // '?' covers it, the word length so far is recorded as a wildcard
                            // position.
                            case QuestionMark:
                                if (!Array.Exists(chars, element => element == nodeValue)) {
                                    if (!Array.Exists(chars, element => element == QuestionMark))
                                        continue;
                                    // A new list is built instead of adding to the shared one,
                                    // because sibling states pushed earlier still hold the
                                    // parent's list.
                                    wildcardPositions = wildcardPositions == null ? new List<int>() : new List<int>(candidate.wildcardPositions);
                                    wildcardPositions.Add(candidate.subword.Length);
                                }
                                subWord.Append(nodeValue);
                                break;
                            // A fixed letter, or 0 for a leading '$', must equal the node's char;
                            // a 0 match is not appended, so the anchor adds nothing to the word.
                            default:
                                if (nodeValue != patternToken.letter)
                                    continue;
                                if (nodeValue != 0)
                                    subWord.Append(nodeValue);
                                break;
                        }

                        patternIndex++;
                        // Reaching the last token on a node that can terminate gives a complete
                        // word.
                        if (patternIndex == patternLength && CanTerminate(node)) {
                            ownSubwords.Add(subWord.ToString());
                        }

                        AddCandidates(stack, tokens, patternIndex, node, chars, subWord.ToString(), wildcardPositions);
                    }
                    else if (node == Nodes[0]) {
                        AddCandidates(stack, tokens, patternIndex, node, chars, candidate.subword, candidate.wildcardPositions);
                    }
                    else if (QuestionMark == patternToken.letter) {
                        var wildcardPositions = candidate.wildcardPositions;
                        var subWord = new StringBuilder(candidate.subword.Length + 1).Append(candidate.subword).Append(nodeValue);
                        char[] newChars;
                        var index = Array.FindIndex(chars, element => element == nodeValue);
                        if (index > -1) {
                            newChars = RemoveIndex(chars, index);
                        }
                        else {
                            var questionMarkIndex = Array.FindIndex(chars, element => element == QuestionMark);
                            if (questionMarkIndex <= -1)
                                continue;
                            newChars = RemoveIndex(chars, questionMarkIndex);
                            wildcardPositions = wildcardPositions == null ? new List<int>() : new List<int>(candidate.wildcardPositions);
                            wildcardPositions.Add(candidate.subword.Length);
                        }

                        var newIndex = patternIndex + 1;
                        if (newIndex == patternLength && CanTerminate(node)) {
                            ownSubwords.Add(subWord.ToString());
                        }

                        // There are two continuations: the first treats this node as the pattern's
                        // '?' and moves on, and the second keeps the token pending so more rack
                        // letters may come first.
                        AddCandidates(stack, tokens, newIndex, node, newChars, subWord.ToString(), wildcardPositions);
                        AddCandidates(stack, tokens, patternIndex, node, newChars, subWord.ToString(), wildcardPositions);
                    }
                    else {
                        // With an unanchored fixed first letter, the node is either a prefix
                        // letter paid from the rack or the pattern letter itself, which costs
                        // nothing.
                        var subWord = new StringBuilder(candidate.subword.Length + 1).Append(candidate.subword).Append(nodeValue);
                        IList<int> wildcardPositions = candidate.wildcardPositions;
                        char[] newChars = null;
                        var continueAdd = true;

                        var index = Array.FindIndex(chars, element => element == nodeValue);
                        if (index > -1) {
                            newChars = RemoveIndex(chars, index);
                        }
                        else {
                            var questionMarkIndex = Array.FindIndex(chars, element => element == QuestionMark);
                            if (questionMarkIndex > -1) {
                                newChars = RemoveIndex(chars, questionMarkIndex);
                                wildcardPositions = wildcardPositions == null ? new List<int>() : new List<int>(candidate.wildcardPositions);
                                wildcardPositions.Add(candidate.subword.Length);
                            }
                            else {
                                continueAdd = false;
                            }
                        }

                        // As a prefix letter, the node leaves the search on the same token.
                        if (continueAdd) {
                            AddCandidates(stack, tokens, patternIndex, node, newChars, subWord.ToString(), wildcardPositions);
                        }

                        // As the pattern letter, the popped state's rack and wildcard list are
                        // kept and the token index advances. Example: with pattern "AT" and rack
                        // "CS", path C-A-T spends C, then takes A and T free, giving "CAT"; S may
                        // then extend it to "CATS".
                        if (nodeValue == patternToken.letter) {
                            var newIndex = patternIndex + 1;
                            if (newIndex == patternLength && CanTerminate(node)) {
                                ownSubwords.Add(subWord.ToString());
                            }
                            AddCandidates(stack, tokens, newIndex, node, chars, subWord.ToString(), candidate.wildcardPositions);
                        }
                    }
                }
                else {
                    // When the pattern is finished or absent, every node except the root costs one
                    // rack letter, its own or a '?'.
                    var subWord = new StringBuilder(candidate.subword.Length + 1).Append(candidate.subword);
                    IList<int> wildcardPositions = candidate.wildcardPositions;
                    char[] newChars = candidate.chars;
                    if (node != Nodes[0]) {
                        var index = Array.FindIndex(chars, element => element == nodeValue);
                        if (index > -1) {
                            newChars = RemoveIndex(chars, index);
                        }
                        else {
                            var questionMarkIndex = Array.FindIndex(chars, element => element == QuestionMark);
                            if (questionMarkIndex <= -1)
                                continue;
                            newChars = RemoveIndex(chars, questionMarkIndex);
                            wildcardPositions = wildcardPositions == null ? new List<int>() : new List<int>(candidate.wildcardPositions);
                            wildcardPositions.Add(candidate.subword.Length);
                        }

                        if (nodeValue != 0)
                            subWord.Append(nodeValue);
                        // The word is recorded whenever the node can terminate, and the search
                        // still keeps extending it from the remaining rack.
                        if (CanTerminate(node))
                            ownSubwords.Add(subWord.ToString());
                    }
                    AddCandidatesFromLetters(stack, node, newChars, subWord.ToString(), wildcardPositions, patternIndex);
                }
            }

            return ownSubwords;
        }

        /// <summary>
        /// Returns a new array one shorter, without the element at removeIndex, and leaves the
        /// input untouched so other states keep their racks. Example: ['C','?','S'] with index 1
        /// gives ['C','S']. Callers pass an index found in the array.
        /// </summary>
        private static char[] RemoveIndex(char[] array, int removeIndex) {
            var result = new char[array.Length - 1];
            var newIndex = 0;
            for (var oldIndex = 0; oldIndex < array.Length; oldIndex++) {
                if (oldIndex == removeIndex)
                    continue;
                result[newIndex] = array[oldIndex];
                newIndex++;
            }
            return result;
        }

        private ChildIterator GetChildIterator(int parent) {
            return new ChildIterator(parent, Nodes);
        }

        /// <summary>
        /// Rejects null and strings under two characters; otherwise at least one letter or '?' must
        /// appear somewhere.
        /// </summary>
        private static bool LettersValid(string letters) {
            if (letters == null || letters.Length < 2)
                return false;

            return LettersRegex.Matches(letters).Count > 0;
        }

        /// <summary>
        /// A null pattern is accepted and yields no tokens, so Subwords then searches on rack
        /// letters alone.
        /// </summary>
        private static bool PatternValid(string pattern) {
            if (pattern == null)
                return true;
            return PatternRegex.Matches(pattern).Count > 0;
        }

        /// <summary>
        /// The first character becomes a non-required token, which free letters may precede, unless
        /// it is '$', which becomes a required 0. Inner characters are required, and a last
        /// character beyond the first is required, with '$' becoming -1. Example: "$C?T$" gives 0,
        /// C, ?, T, -1, all required; "AB" gives an optional A then a required B; a one-character
        /// pattern gives one optional token.
        /// </summary>
        private IList<PatternToken> processPattern(string pattern) {
            IList<PatternToken> tokens = new List<PatternToken>();
            if (string.IsNullOrEmpty(pattern))
                return tokens;
            var length = pattern.Length;

            var first = pattern[0];
            if (PatternSubstringEnd == first)
                tokens.Add(new PatternToken(0, true));
            else
                tokens.Add(new PatternToken(first, false));

            for (var i = 1; i < length - 1; i++)
            {
                var middle = pattern[i];
                tokens.Add(new PatternToken(middle, true));
            }

            {
                var last = pattern[length - 1];
                if (length > 1)
                    tokens.Add(PatternSubstringEnd == last ? new PatternToken(-1, true) : new PatternToken(last, true));
            }

            return tokens;
        }

        /// <summary>
        /// Scans the node's children in order and returns the first whose char equals c, or -1 when
        /// none does.
        /// </summary>
        private int FindChild(int node, char c) {
            var iterator = GetChildIterator(node);
            while (iterator.HasNext()) {
                iterator.MoveNext();
                var maybe = iterator.Current;
                if (GetChar(maybe) == c)
                    return maybe;
            }

            return -1;
        }

        /// <summary>
        /// Pushes the states to try after node, chosen by the token at patternIndex. Pushed states
        /// keep patternIndex, so Subwords tests each popped child against that same token. Past the
        /// last token, children are chosen from the rack alone.
        /// </summary>
        private void AddCandidates(Stack<StackEntry> stack, IList<PatternToken> patternTokens, int patternIndex, int node, char[] letters, string subword, IList<int> wildcardPositions) {
            if (patternIndex >= patternTokens.Count) {
                //Add every possible next step reachable by letters
                AddCandidatesFromLetters(stack, node, letters, subword, wildcardPositions, patternIndex);
                return;
            }

            var nextPatternToken = patternTokens[patternIndex];
            if (nextPatternToken.required) {
                //We need to add only those nodes that match the required letter
                switch (nextPatternToken.letter) {
                    // The end anchor is checked on the current node, so the node itself is pushed
                    // again rather than a child.
                    case -1:
                        stack.Push(new StackEntry(node, letters, subword, wildcardPositions, patternIndex));
                        break;
                    // If the rack holds a '?', every child is pushed, once per distinct rack
                    // letter; otherwise only children matching a rack letter are pushed. An empty
                    // rack pushes nothing.
                    case QuestionMark:
                        foreach (var c in GetUniqueLetters(letters)) {
                            if (Array.FindIndex(letters, element => element == QuestionMark) > -1) {
                                var iterator = GetChildIterator(node);
                                while (iterator.HasNext()) {
                                    iterator.MoveNext();
                                    stack.Push(new StackEntry(iterator.Current, letters, subword, wildcardPositions, patternIndex));
                                }
                            }
                            else {
                                var foundChild = FindChild(node, c);
                                if (-1 != foundChild)
                                    stack.Push(new StackEntry(foundChild, letters, subword, wildcardPositions, patternIndex));
                            }
                        }
                        break;
                    default:
                        var found = FindChild(node, (char)nextPatternToken.letter);
                        if (-1 != found) {
                            stack.Push(new StackEntry(found, letters, subword, wildcardPositions, patternIndex));
                        }
                        break;
                }
            }
            else {
                // The child for an optional fixed letter is pushed as the free pattern letter, and
                // rack-driven children are pushed as possible prefix letters.
                if (nextPatternToken.letter != QuestionMark) { //Find the letter in the trie and explore!
                    var found = FindChild(node, (char)nextPatternToken.letter);
                    if (found != -1)
                        stack.Push(new StackEntry(found, letters, subword, wildcardPositions, patternIndex));
                }

                //Add all possibilities that can be made from the given letters
                AddCandidatesFromLetters(stack, node, letters, subword, wildcardPositions, patternIndex);
            }
        }

        /// <summary>
        /// A rack '?' could be any letter, so every child is pushed; otherwise one child is pushed
        /// per distinct rack letter that exists under node.
        /// </summary>
        private void AddCandidatesFromLetters(Stack<StackEntry> stack, int node, char[] letters, string subword, IList<int> wildcardPositions, int patternIndex) {
            //If we have a wildcard, we're starting our search on every branch that contains a valid next step
            if (Array.FindIndex(letters, element => element == QuestionMark) > -1) {
                var iterator = GetChildIterator(node);
                while (iterator.HasNext()) {
                    iterator.MoveNext();
                    stack.Push(new StackEntry(iterator.Current, letters, subword, wildcardPositions, patternIndex));
                }

                return;
            }

            foreach (var letter in GetUniqueLetters(letters)) {
                var found = FindChild(node, letter);
                if (-1 != found)
                    stack.Push(new StackEntry(found, letters, subword, wildcardPositions, patternIndex));
            }
        }

        /// <summary>
        /// Keeps only distinct characters, so a letter held twice in the rack is not expanded twice
        /// at the same node.
        /// </summary>
        private static IEnumerable<char> GetUniqueLetters(IEnumerable<char> letters) {
            ISet<char> uniqueLetters = new HashSet<char>();
            foreach (var letter in letters) {
                uniqueLetters.Add(letter);
            }
            return uniqueLetters;
        }

        /// <summary>
        /// Counts children by stepping from the first child until one carries the last-child bit,
        /// giving 0 when the first-child index decodes to -1. Contains uses this count to bound
        /// GetChildAt.
        /// </summary>
        public int GetChildrenNumber(int parent) {
            var n = 0;

            var index = GetFirstChildIndex(parent);
            if (index != -1) {
                do {
                    index = GetChildAt(parent, n);
                    Tools.AssertTool.AssertIsTrue(index != -1);
                    ++n;
                } while (false == IsLastChild(index));
            }
            return n;
        }

        /// <summary>
        /// Reads the slot at an offset from the first child with no check of the last-child bit, so
        /// index must stay below GetChildrenNumber(parent).
        /// </summary>
        public int GetChildAt(int parent, int index) {
            var childIndex = GetFirstChildIndex(parent);
            Tools.AssertTool.AssertIsTrue(childIndex != -1);
            return Nodes[childIndex + index];
        }

        /// <summary>
        /// Walks from the root one character per step, scanning children linearly, with no case
        /// folding. Words under two characters are rejected. The walk must end on a node that can
        /// terminate, so a stored prefix alone does not count.
        /// </summary>
        public bool Contains(string word) {
            if (word.Length < 2) {
                return false;
            }
            var node = Root;
            for (var i = 0; i < word.Length; i++) {
                var c = word[i];
                //find the child of the current node that represents the next character
                var children = GetChildrenNumber(node);
                var found = false;
                for (var j = 0; j < children; j++) {
                    var childNode = GetChildAt(node, j);
                    if (GetChar(childNode) == c) {
                        node = childNode;
                        found = true;
                        break;
                    }
                }

                if (false == found || i == word.Length - 1 && false == CanTerminate(node)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Bits 10 and up hold the first child's index in Nodes. Example: 5953 = (5 &lt;&lt; 10) |
        /// (1 &lt;&lt; 9) | (1 &lt;&lt; 8) | 65 has first child 5, is a last child, can terminate
        /// and has char 'A'. The shift is arithmetic, so -1 decodes to -1.
        /// </summary>
        private static int GetFirstChildIndex(int node) {
            var value = node >> 10;
            return value;
        }

        /// <summary>
        /// Bit 9 marks the final sibling in a run of consecutive children.
        /// </summary>
        private static bool IsLastChild(int node) {
            var value = node >> 9 & 1;
            return value == 1;
        }

        /// <summary>
        /// Bit 8 marks a node where a word may end.
        /// </summary>
        public static bool CanTerminate(int node) {
            var value = node >> 8 & 1;
            return value == 1;
        }

        /// <summary>
        /// The low 8 bits hold the character code, so only codes 0 to 255 fit.
        /// </summary>
        public static char GetChar(int node) {
            var value = node & 255;
            return (char)value;
        }

        // ReSharper disable once InconsistentNaming
        private sealed class ChildIterator : IEnumerator<int> {
            /// <summary>
            /// This is the index in the shared Nodes array of the next child to return, starting at
            /// the parent's first child.
            /// </summary>
            private int childIndex;

            internal ChildIterator(int parent, int[] nodes) {
                childIndex = GetFirstChildIndex(parent);
                TmpNodes = nodes;
            }

            private int[] TmpNodes { get; }

            #region IEnumerator implementation

            public void Dispose() {
            }

            /// <summary>
            /// Throws instead of returning false, so callers must check HasNext before each call.
            /// </summary>
            public bool MoveNext() {
                if (false == HasNext()) {
                    throw new Exception("Has no next item");
                }

                Current = TmpNodes[childIndex];
                ++childIndex;
                return true;
            }

            public void Reset() {
                throw new NotSupportedException();
            }

            public int Current { get; private set; }

            object System.Collections.IEnumerator.Current {
                get { return Current; }
            }

            #endregion

            /// <summary>
            /// Looks at the last-child bit of the item just returned, so the last child is still
            /// yielded before iteration stops; Current starts at 0, which has that bit clear.
            /// </summary>
            public bool HasNext() {
                if (-1 == childIndex) {
                    return false;
                }

                if (IsLastChild(Current)) {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// letter holds a character code, 0 for a leading '$' or -1 for a trailing '$'. required is
        /// false only for a first token without '$', which free rack letters may precede.
        /// </summary>
        private class PatternToken {
            public readonly int letter;
            public readonly bool required;

            public PatternToken(int letter, bool required) {
                this.letter = letter;
                this.required = required;
            }
        }

        /// <summary>
        /// Holds one search state: the node reached, the rack left, the word built so far, the next
        /// token index, and the indexes a rack '?' filled. chars is cloned on construction, but
        /// wildcardPositions is shared by reference, and the four-argument constructor leaves it
        /// null.
        /// </summary>
        private class StackEntry {
            public readonly IList<int> wildcardPositions;
            public readonly char[] chars;
            public readonly int node;
            public readonly int patternIndex;
            public readonly string subword;

            public StackEntry(int node, char[] chars, string subword, int patternIndex) {
                this.node = node;
                this.chars = (char[])chars.Clone();
                this.subword = subword;
                this.patternIndex = patternIndex;
            }

            public StackEntry(int node, char[] chars, string subword, IList<int> wildcardPositions, int patternIndex) : this(node, chars, subword, patternIndex) {
                this.wildcardPositions = wildcardPositions;
            }
        }
    }
}
