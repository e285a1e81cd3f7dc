/*
 * Classifies tile letters as vowels, consonants, jokers (the space character) or expensive
 * letters, and counts them in hands and pulls. It also draws random tiles from a pull and decides
 * when a game is over. The counting and threshold methods all go through the char overloads of
 * IsVowel and IsConsonant. Nullable wrappers around those overloads skip empty hand slots and
 * count jokers only when asked. The end-of-game check branches on the pull mode; in duplicate mode
 * play ends once the remaining pull and hand letters can no longer mix vowels and consonants.
 */
using System.Collections.Generic;
using System.Linq;
using Tools;

namespace Board {

    public static class LettersHelper {

        /// <summary>
        /// The comparison is strict. Example: {'A', null, ' '} with includingJokers set counts 2,
        /// so a number of 2 gives false and a number of 3 gives true.
        /// </summary>
        public static bool ContainsLessThanXVowels(char?[] letters, int number, bool includingJokers, bool includingY) {
            return GetVowelsNumber(letters, includingJokers, includingY) < number;
        }

        public static bool ContainsLessThanXConsonants(char?[] letters, int number, bool includingJokers) {
            return GetConsonantsNumber(letters, includingJokers) < number;
        }

        internal static bool ContainsMoreThanXVowels(char?[] letters, int number, bool includingJokers, bool includingY) {
            return GetVowelsNumber(letters, includingJokers, includingY) > number;
        }

        internal static bool ContainsMoreThanXConsonants(char?[] letters, int number, bool includingJokers) {
            return GetConsonantsNumber(letters, includingJokers) > number;
        }

        /// <summary>
        /// Collects only the non-null slots of the hand into a plain list, so empty slots are not
        /// judged as letters, then applies the list rule.
        /// </summary>
        private static bool containsOnlyVowelsOrConsonants(HandLetters letters) {
            var lettersList = new List<char>();

            foreach (char? letter in letters.LettersTable) {
                if (letter != null) {
                    lettersList.Add((char) letter);
                }
            }
            return containsOnlyVowelsOrConsonants(lettersList);
        }

        /// <summary>
        /// True when every letter is a vowel (Y included) or every letter is a consonant, and true
        /// for an empty list. A joker falls into the last branch and gives false, as does the first
        /// letter whose class differs from an earlier one.
        /// </summary>
        private static bool containsOnlyVowelsOrConsonants(List<char> letters) {
            bool contains_vowel = false;
            bool contains_consonant = false;
            foreach (char letter in letters) {
                if (IsVowel(letter, true)) {
                    if (contains_consonant) {
                        return false;
                    }
                    contains_vowel = true;
                } else if (IsConsonant(letter)) {
                    if (contains_vowel) {
                        return false;
                    }
                    contains_consonant = true;
                } else {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the pull before adding the hand's non-null letters, so the caller's pull list is
        /// not modified.
        /// </summary>
        private static bool containsOnlyVowelsOrConsonants(HandLetters letters, List<char> lettersPull) {
            var allLetters = new List<char>(lettersPull);
            allLetters.AddRange(letters.LettersTable.Where(letter => letter != null).Select(letter => letter.Value));
            return containsOnlyVowelsOrConsonants(allLetters);
        }

        public static int GetConsonantsNumber(char?[] letters, bool includingJokers) {
            return letters.Count(character => IsConsonant(character, includingJokers));
        }

        public static int GetConsonantsNumber(List<char> letters, bool includingJokers) {
            return letters.Count(character => IsConsonant(character, includingJokers));
        }

        public static int GetVowelsNumber(char?[] letters, bool includingJokers, bool includingY) {
            return letters.Count(character => IsVowel(character, includingJokers, includingY));
        }

        public static int GetVowelsNumber(List<char> letters, bool includingJokers, bool includingY) {
            return letters.Count(character => IsVowel(character, includingJokers, includingY));
        }

        public static int GetJokersNumber(IEnumerable<char> letters) {
            return letters.Count(IsJoker);
        }

        /// <summary>
        /// Null slots never count, and a joker counts only when includingJokers is set.
        /// </summary>
        private static bool IsConsonant(char? character, bool includingJokers) {
            return character != null && (IsConsonant((char) character) || includingJokers && IsJoker((char) character));
        }

        private static bool IsVowel(char? character, bool includingJokers, bool includingY) {
            return character != null && (IsVowel((char) character, includingY) || includingJokers && IsJoker((char) character));
        }

        public static bool IsVowel(char character, bool includingY) {
            switch (character) {
                case 'A':
                case 'E':
                case 'I':
                case 'O':
                case 'U':
                    return true;
                case 'Y':
                    return includingY;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Anything that is neither a vowel (with Y treated as a vowel) nor the joker space counts,
        /// so Y is never a consonant and any non-letter character would count as one.
        /// </summary>
        public static bool IsConsonant(char character) {
            return !IsVowel(character, true) && character != ' ';
        }

        public static bool IsExpensiveLetter(char character) {
            return character == 'J' || character == 'K' || character == 'Q' || character == 'W' || character == 'X' || character == 'Y' || character == 'Z';
        }

        public static bool IsJoker(char character) {
            return character == ' ';
        }

        /// <summary>
        /// Works on a copy of the pull with one occurrence removed per excluded letter, so
        /// excluding 'E' twice from a pull holding three 'E's leaves one drawable. The drawn letter
        /// is then removed, one occurrence, from the caller's list itself. Returns null and leaves
        /// the pull untouched when nothing remains after the exclusions.
        /// </summary>
        public static char? GetRandomTile(List<char> newLettersPull, bool canPickJoker, IEnumerable<char> excludedLetters) {
            char? randomLetter = null;
            var newLettersPullWithoutExcludedLetters = new List<char>(newLettersPull);
            // Pull tile
            foreach (char excludedLetter in excludedLetters) {
                newLettersPullWithoutExcludedLetters.Remove(excludedLetter);
            }
            if (newLettersPullWithoutExcludedLetters.Any()) {
                int randomIndex;
                do {
                    // With no joker allowed, redraws while a joker comes up, but stops when only
                    // jokers are left, and a joker is then returned anyway.
                    randomIndex = ThreadSafeRandom.GetInt(newLettersPullWithoutExcludedLetters.Count - 1);
                    randomLetter = newLettersPullWithoutExcludedLetters[randomIndex];
                    if (canPickJoker) {
                        break;
                    }
                    // Letter can be a joker so picking it again until it's not a joker or unless only jokers are left
                } while (randomLetter == ' ' && newLettersPullWithoutExcludedLetters.Any(letter => letter != ' '));

                newLettersPull.Remove(randomLetter.Value);
            }

            return randomLetter;
        }
        
        /// <summary>
        /// A mode other than the two handled trips the assertion, and the game is then reported as
        /// not over.
        /// </summary>
        public static bool IsTheEndOfGame(LettersPullMode lettersPullMode, List<char> lettersPull, HandLetters handLetters, NewWord word, bool isJokerGame) {
            switch (lettersPullMode) {
                case LettersPullMode.DUPLICATE:
                    return IsTheEndOfDuplicateGame(lettersPull, handLetters, word, isJokerGame);
                case LettersPullMode.NO_RULE:
                    return IsTheEndOfClassicGame(lettersPull, new[] {handLetters});
            }
            AssertTool.ShouldNotBeCalled();
            return false;
        }

        /// <summary>
        /// Checks run in order and the first match decides. A played joker whose letter is still in
        /// the pull keeps the game going, and fewer than two letters in pull and hand together ends
        /// it. Any joker or Y left in pull or hand keeps it going, and pull plus hand being all
        /// vowels or all consonants ends it. Example: pull {'A','E'} with hand {'I'} gives true,
        /// while pull {'A','B'} reaches the pull-count check and gives false.
        /// </summary>
        private static bool IsTheEndOfDuplicateGame(List<char> lettersPull, HandLetters handLetters, NewWord word, bool isJokerGame) {
            if (isJokerGame && word != null && word.JokerReplacementLetters.Any(lettersPull.Contains)) {
                return false;
            }
            if (lettersPull.Count + handLetters.LettersNumber < 2) {
                return true;
            }
            if (lettersPull.Contains(' ') || lettersPull.Contains('Y') || handLetters.ContainsJoker() || handLetters.Contains('Y')) {
                return false;
            }
            if (containsOnlyVowelsOrConsonants(handLetters, lettersPull)) {
                return true;
            }
            if (lettersPull.Count > 0) {
                return false;
            }
            // Remaining letters in hands
            if (handLetters.LettersNumber <= 1) {
                return true;
            }
            return containsOnlyVowelsOrConsonants(handLetters);
        }

        /// <summary>
        /// Needs both an empty pull and at least one empty hand, so an empty list of hands gives
        /// false.
        /// </summary>
        public static bool IsTheEndOfClassicGame(IEnumerable<char> lettersPull, IEnumerable<HandLetters> handLettersList) {
            return !lettersPull.Any() && handLettersList.Any(handLetter => handLetter.IsEmpty);
        }

    }

}
