/*
 * Holds the text of one definition together with the word info that applies to it, parsed from
 * "info|text".
 */
using System.Collections.Generic;
using Tools;

namespace Definitions {
    public class PureDefinition {
        private readonly string definition;
        private List<WordInfo> wordInfo;

        public PureDefinition(string definition_, List<WordInfo> wordInfo_) {
            definition = definition_;
            wordInfo = wordInfo_;
        }

        /// <summary>
        /// "m_pl|text" gives word info read from "m" and "pl" with '_' as separator, plus the
        /// definition "text". The assertion needs exactly one '|', so the text itself can hold
        /// none.
        /// </summary>
        public static PureDefinition parse(string s) {
            var split = s.Split('|');
            AssertTool.AssertIsTrue(split.Length == 2);

            var wordInfo_ = BaseWordDefinition.parseWordInfo(split[0], '_');

            var definition_ = split[1];

            return new PureDefinition(definition_, wordInfo_);
        }

        public string getDefinition() {
            return definition;
        }
    }
}
