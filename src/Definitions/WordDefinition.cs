/*
 * Word definition entry that adds a split definition and a back-reference on top of
 * BaseWordDefinition. It also provides a static helper for putting normalized words into a set.
 */
using System;
using System.Collections.Generic;
using Tools;

namespace Definitions{
public class WordDefinition: BaseWordDefinition
{
    private readonly SendsBackTo sendsBackTo;
    private readonly SplitDefinition splitDefinition;

    private WordDefinition(SplitDefinition splitDefinition_,
            List<String> baseWords_,
              List<bool> invariables_,
              List<String> prefixes_,
              List<List<InvOrNotWord>> terminations_,
              List<WordInfo> wordInfo_,
              PluralOrFeminineInfo pluralsOrFeminines_,
              List<WordType> wordTypes_,
              string invButSendsTo_,
              List<String> equalsToList_,
              SendsBackTo sendsBackTo_,
              List<PureDefinition> pureDefinitions_) : base(baseWords_, invariables_, wordInfo_, prefixes_, terminations_, pluralsOrFeminines_, wordTypes_, invButSendsTo_, equalsToList_, pureDefinitions_)
    {
        splitDefinition = splitDefinition_;
        this.sendsBackTo = sendsBackTo_;
    }

    /// <summary>
    /// Words are stored through TextTool.NormalizeWord, so spellings that normalize to the same
    /// text are kept once. VerbType.conjugate collects forms this way.
    /// </summary>
    public static void addWord(ISet<String> words, String word) {
        words.Add(TextTool.NormalizeWord(word));
    }

    /// <summary>
    /// Delegates to the stored SplitDefinition's getDefinitionID.
    /// </summary>
    public int getSplitDefinitionID() {
        return splitDefinition.getDefinitionID();
    }

    public SendsBackTo getSendsBackTo() {
        return sendsBackTo;
    }
}
}
