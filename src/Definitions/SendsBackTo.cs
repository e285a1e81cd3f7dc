/*
 * Holds the word and optional definition ID that an entry points back to, parsed from "id|word".
 */
using System.Linq;
using Tools;

namespace Definitions {
    public class SendsBackTo {
        private readonly string definitionIDLink;

        private readonly string sendsBackToWord;

        public SendsBackTo(string sendsBackToWord_, string definitionIDLink_) {
            sendsBackToWord = sendsBackToWord_;
            definitionIDLink = definitionIDLink_;
        }

        public string getWord() {
            return sendsBackToWord;
        }

        public string getDefinitionID() {
            return definitionIDLink;
        }

        /// <summary>
        /// Empty text gives null. Otherwise there must be exactly one '|': "|mot" gives word "mot"
        /// with a null ID, and "12|mot" gives ID "12". The text order is ID then word, while the
        /// constructor takes the word first.
        /// </summary>
        public static SendsBackTo parse(string s) {
            if (!s.Any()) {
                return null;
            }

            var split = s.Split('|');
            AssertTool.AssertIsTrue(split.Length == 2);

            string definitionIDLink_;
            if (!split[0].Any()) {
                definitionIDLink_ = null;
            } else {
                definitionIDLink_ = split[0];
            }

            return new SendsBackTo(split[1], definitionIDLink_);
        }
    }
}
