/*
 * Holds a list of plural or feminine word forms plus a flag telling which of the two they are, and
 * enumerates the forms in list order. It is either built from parsed text or started empty and
 * filled through add and setIsPlural.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tools;

namespace Definitions {
    public class PluralOrFeminineInfo : IEnumerable<InvOrNotWord> {
        private bool isPlural;

        /// <summary>
        /// The parameterless constructor keeps this empty list, while the other constructor
        /// replaces it with the list passed in.
        /// </summary>
        private readonly List<InvOrNotWord> words = new();

        public PluralOrFeminineInfo(bool isPlural_, List<InvOrNotWord> words_) {
            isPlural = isPlural_;
            words = words_;
        }

        public PluralOrFeminineInfo() { }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public IEnumerator<InvOrNotWord> GetEnumerator() {
            foreach (var item in words) {
                yield return item;
            }
        }

        public void setIsPlural(bool isPlural_) {
            isPlural = isPlural_;
        }

        public void add(string pluralOrFeminine, bool isInvariable) {
            words.Add(new InvOrNotWord(pluralOrFeminine, isInvariable));
        }

        public List<InvOrNotWord> getWords() {
            return words;
        }

        public bool isEmpty() {
            return !words.Any();
        }

        public bool IsPlural() {
            return isPlural;
        }

        /// <summary>
        /// The text must hold exactly one ';', with the forms before it and the flag after it, e.g.
        /// "aux|als_;1" gives forms [aux, als (invariable)] with IsPlural true. Any flag other than
        /// "1" means feminine, i.e. not plural, and an empty first part gives no forms.
        /// </summary>
        public static PluralOrFeminineInfo parse(string s) {
            var split = s.Split(';');
            AssertTool.AssertIsTrue(split.Length == 2);

            var words_ = parseInvOrNotWords(split[0]);
            var isPlural_ = split[1].Equals("1");

            return new PluralOrFeminineInfo(isPlural_, words_);
        }

        private static List<InvOrNotWord> parseInvOrNotWords(string s) {
            var baseWords_ = new List<InvOrNotWord>();
            if (s.Any()) {
                var split = s.Split('|');
                foreach (var item in split) {
                    baseWords_.Add(InvOrNotWord.parse(item));
                }
            }

            return baseWords_;
        }

        public int size() {
            return words.Count;
        }
    }
}
