/*
 * Pairs a word with an invariable flag, read from text where a trailing "_" marks the word as
 * invariable.
 */
using Tools;

namespace Definitions {
    public class InvOrNotWord {
        private readonly bool isInvariable;
        private readonly string word;

        public InvOrNotWord(string word_, bool isInvariable_) {
            word = word_;
            isInvariable = isInvariable_;
        }

        public string getWord() {
            return word;
        }

        public bool IsInvariable() {
            return isInvariable;
        }

        /// <summary>
        /// "mot" gives (mot, false) and "mot_" gives (mot, true), since any second part sets the
        /// flag whatever it holds. The assertion rejects text with more than one '_'.
        /// </summary>
        public static InvOrNotWord parse(string s) {
            var split = s.Split('_');
            AssertTool.AssertIsTrue(split.Length is >= 1 and <= 2);

            var word_ = split[0];
            var isInvariable_ = split.Length > 1;

            return new InvOrNotWord(word_, isInvariable_);
        }
    }
}
