/*
 * Extends the base definition with a definition index and parses it from one line of eleven
 * '$'-separated fields. It can also be built from a WordDefinition, copying that definition's
 * fields, as long as the definition has no sends-back-to link. Inner fields use ';', '|' and '_',
 * so they never clash with the outer '$'.
 */
using System.Collections.Generic;
using Tools;

namespace Definitions {
    public class SimplifiedWordDefinition : BaseWordDefinition {
        int definitionIndex;

        public SimplifiedWordDefinition(int definitionIndex_, List<string> baseWords_, List<bool> invariables_,
            List<WordInfo> wordInfo_, List<string> prefixes_, List<List<InvOrNotWord>> terminations_,
            PluralOrFeminineInfo pluralsOrFeminines_, List<WordType> wordTypes_, string invButSendsTo_,
            List<string> equalsToList_, List<PureDefinition> definitions_) : base(
                baseWords_, invariables_, wordInfo_, prefixes_, terminations_, pluralsOrFeminines_, wordTypes_,
                invButSendsTo_, equalsToList_, definitions_
            ) {
            definitionIndex = definitionIndex_;
        }

        /// <summary>
        /// Uses the split definition ID as the index. The assertion only allows definitions whose
        /// getSendsBackTo is null.
        /// </summary>
        public SimplifiedWordDefinition(WordDefinition definition) : this(
            definition.getSplitDefinitionID(), definition.getBaseWords(),
            definition.getInvariables(), definition.getWordInfo(), definition.getPrefixes(), definition.getTerminations(),
            definition.getPluralsOrFeminines(), definition.getWordTypes(), definition.getInvButSendsTo(),
            definition.getEqualsToList(), definition.getPureDefinitions()
        ) {
            AssertTool.AssertNull(definition.getSendsBackTo());
        }

        public int getDefinitionIndex() {
            return definitionIndex;
        }

        public void setDefinitionIndex(int definitionIndex_) {
            definitionIndex = definitionIndex_;
        }

        /// <summary>
        /// Field order: index, base words, invariables, prefixes (empty entries become null),
        /// terminations, word info, plural or feminine info, word types, inv-but-sends-to,
        /// equals-to list, pure definitions. Ten '$' in the line give the eleven parts the
        /// assertion needs.
        /// </summary>
        public static SimplifiedWordDefinition parse(string line) {
            // The '!' makes the last field end with a known character. It is stripped again before
            // the pure definitions are parsed, so the field's own content reaches the parser
            // unchanged.
            line += "!";
            var split = line.Split(FIRST_LEVEL_SEPARATOR_WITH_ANTI_SLASH);
            AssertTool.AssertIsTrue(split.Length == 11);

            var definitionIndex_ = int.Parse(split[0]);
            var baseWords_ = parseItems(split[1], false);
            var invariables_ = parseBooleans(split[2]);
            var prefixes_ = parseItems(split[3], true);
            var terminations_ = parseTerminations(split[4]);
            var wordInfo_ = parseWordInfo(split[5], ';');
            var pluralsOrFeminines_ = PluralOrFeminineInfo.parse(split[6]);
            var wordTypes_ = parseWordTypes(split[7]);
            var invButSendsTo_ = parseInvButSendsTo(split[8]);
            var equalsToList_ = parseItems(split[9], false);
            var pureDefinitions_ =
                parsePureDefinitions(Tools.TextTool.Substring(split[10], 0, split[10].Length - 1));

            return new SimplifiedWordDefinition(
                definitionIndex_, baseWords_, invariables_, wordInfo_, prefixes_, terminations_,
                pluralsOrFeminines_, wordTypes_, invButSendsTo_, equalsToList_, pureDefinitions_
            );
        }
    }
}
