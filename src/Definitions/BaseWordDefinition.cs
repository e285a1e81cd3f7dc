/*
 * Holds the parsed parts of a word definition in ten fields: base words, invariable flags, word
 * info, prefixes, terminations, plural or feminine forms, word types, an inv-but-sends-to word, an
 * equals-to list and pure definitions. The constructor and apply both set all ten fields together.
 * The static helpers turn one text field each into its list, and subclasses such as
 * SimplifiedWordDefinition call them field by field while parsing a whole line. An empty field
 * always gives an empty list, or null for the single-string field, never a list holding one empty
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;

namespace Definitions {
    public class BaseWordDefinition {
        public static char FIRST_LEVEL_SEPARATOR = '$';
        public static char FIRST_LEVEL_SEPARATOR_WITH_ANTI_SLASH = '$';

        private List<string> baseWords;
        private List<string> equalsToList;
        private List<bool> invariables;
        private string invButSendsTo;
        private PluralOrFeminineInfo pluralsOrFeminines;
        private List<string> prefixes;
        private List<PureDefinition> pureDefinitions;
        private List<List<InvOrNotWord>> terminations;
        private List<WordInfo> wordInfo;
        private List<WordType> wordTypes;

        /// <summary>
        /// Stores the given lists as they are, without copying, so the getters below hand back
        /// these same instances.
        /// </summary>
        public BaseWordDefinition(List<string> baseWords_, List<bool> invariables_, List<WordInfo> wordInfo_,
            List<string> prefixes_, List<List<InvOrNotWord>> terminations_, PluralOrFeminineInfo pluralsOrFeminines_,
            List<WordType> wordTypes_, string invButSendsTo_, List<string> equalsToList_,
            List<PureDefinition> pureDefinitions_) {
            baseWords = baseWords_;
            invariables = invariables_;
            wordInfo = wordInfo_;
            prefixes = prefixes_;
            terminations = terminations_;
            pluralsOrFeminines = pluralsOrFeminines_;
            wordTypes = wordTypes_;
            invButSendsTo = invButSendsTo_;
            equalsToList = equalsToList_;
            pureDefinitions = pureDefinitions_;
        }

        /// <summary>
        /// Replaces every field at once, in the same order as the constructor, so a subclass can
        /// reload an existing object in place.
        /// </summary>
        protected void apply(List<string> baseWords_, List<bool> invariables_, List<WordInfo> wordInfo_,
            List<string> prefixes_, List<List<InvOrNotWord>> terminations_, PluralOrFeminineInfo pluralsOrFeminines_,
            List<WordType> wordTypes_, string invButSendsTo_, List<string> equalsToList_,
            List<PureDefinition> pureDefinitions_) {
            baseWords = baseWords_;
            invariables = invariables_;
            wordInfo = wordInfo_;
            prefixes = prefixes_;
            terminations = terminations_;
            pluralsOrFeminines = pluralsOrFeminines_;
            wordTypes = wordTypes_;
            invButSendsTo = invButSendsTo_;
            equalsToList = equalsToList_;
            pureDefinitions = pureDefinitions_;
        }

        public List<string> getBaseWords() {
            return baseWords;
        }

        public List<bool> getInvariables() {
            return invariables;
        }

        public List<WordType> getWordTypes() {
            return wordTypes;
        }

        public string getInvButSendsTo() {
            return invButSendsTo;
        }

        public List<WordInfo> getWordInfo() {
            return wordInfo;
        }

        public List<string> getEqualsToList() {
            return equalsToList;
        }

        public List<string> getPrefixes() {
            return prefixes;
        }

        public List<List<InvOrNotWord>> getTerminations() {
            return terminations;
        }

        public PluralOrFeminineInfo getPluralsOrFeminines() {
            return pluralsOrFeminines;
        }

        public List<PureDefinition> getPureDefinitions() {
            return pureDefinitions;
        }

        /// <summary>
        /// An empty string gives an empty list rather than the single empty entry that Split would
        /// give. With replaceNulls, empty entries become null, e.g. ";a;" gives [null, "a", null],
        /// while without it they stay "".
        /// </summary>
        protected static List<string> parseItems(string s, bool replaceNulls) {
            var baseWords_ = new List<string>();
            if (s.Any()) {
                var split = s.Split(';');
                baseWords_.AddRange(split);
                if (replaceNulls) {
                    for (var i = 0; i < baseWords_.Count; i++) {
                        if (!baseWords_[i].Any()) {
                            baseWords_[i] = null;
                        }
                    }
                }
            }

            return baseWords_;
        }

        private static List<bool> parsebools(string s) {
            var baseWords_ = new List<bool>();
            if (s.Any()) {
                var split = s.Split(';');
                foreach (var item in split) {
                    // Only the exact text "1" counts as true, e.g. "1;0;x" gives [true, false,
                    // false].
                    baseWords_.Add(item.Equals("1"));
                }
            }

            return baseWords_;
        }

        /// <summary>
        /// Entries are split on ';' and their alternatives on '|', and each alternative is read by
        /// InvOrNotWord.parse, e.g. "er|ir_;re" gives [[er, ir (invariable)], [re]].
        /// </summary>
        protected static List<List<InvOrNotWord>> parseTerminations(string s) {
            var terminations_ = new List<List<InvOrNotWord>>();
            if (s.Any()) {
                var split1 = s.Split(';');
                foreach (var item in split1) {
                    var split2 = item.Split('|');
                    var list = new List<InvOrNotWord>();
                    foreach (var t in split2) {
                        list.Add(InvOrNotWord.parse(t));
                    }

                    terminations_.Add(list);
                }
            }

            return terminations_;
        }

        protected static List<WordType> parseWordTypes(string s) {
            var wordTypes_ = new List<WordType>();
            if (s.Any()) {
                var split = s.Split(';');
                foreach (var item in split) {
                    wordTypes_.Add(WordType.parse(item));
                }
            }

            return wordTypes_;
        }

        /// <summary>
        /// The separator is a parameter because whole-line word info is split on ';' while
        /// PureDefinition.parse passes '_' for the info inside one definition. Each part is mapped
        /// through WordInfoHelper.getFromAbbrv, in order.
        /// </summary>
        public static List<WordInfo> parseWordInfo(string s, char separator) {
            var wordInfo_ = new List<WordInfo>();
            if (s.Any()) {
                var split = s.Split(separator);
                wordInfo_.AddRange(split.Select(WordInfoHelper.getFromAbbrv));
            }

            return wordInfo_;
        }

        protected static List<PureDefinition> parsePureDefinitions(string s) {
            var pureDefinitions_ = new List<PureDefinition>();
            if (s.Any()) {
                var split = s.Split(';');
                foreach (var item in split) {
                    pureDefinitions_.Add(PureDefinition.parse(item));
                }
            }

            return pureDefinitions_;
        }

        /// <summary>
        /// Maps the empty string to null so callers can test for a missing target with a null
        /// check.
        /// </summary>
        protected static string parseInvButSendsTo(string s) {
            if (!s.Any()) {
                return null;
            }

            return s;
        }

        /// <summary>
        /// Same rule as parsebools: only "1" is true, e.g. "1;0;1" gives [true, false, true].
        /// </summary>
        protected static List<bool> parseBooleans(string s) {
            var booleans = new List<bool>();
            if (s.Any()) {
                var split = s.Split(';');
                booleans.AddRange(split.Select(boolStr => boolStr.Equals("1")));
            }

            return booleans;
        }
    }
}
