/*
 * Expands an infinitive into every inflected form of one conjugation pattern, where the pattern is
 * stored as ending lists per tense, mood or participle. conjugate cuts the pattern's variable tail
 * off the given infinitive to get a stem, then appends each ending list in turn to that stem and
 * passes every result to WordDefinition.addWord with the caller's set. The ending lists are set
 * once in the constructor, and conjugate writes only to the set it is given.
 */
using System.Collections.Generic;
using Tools;

namespace Definitions
{
    public class VerbConjugation
    {
        private readonly string            baseVerb;
        private readonly List<string> conditionnelPresent;
        /// <summary>
        /// Count of leading characters of baseVerb that belong to the stem, so baseVerb.Length -
        /// fixedVerbLength characters are cut from the end of each infinitive.
        /// </summary>
        private readonly int        fixedVerbLength;
        private readonly List<string>        futurSimple;
        private readonly List<string>          imparfait;
        private readonly List<string>           imperatif;
        private readonly List<string>         infinitives;
        private readonly List<string>      participePasse;
        private readonly List<string>    participePresent;
        private readonly List<string>         passeSimple;
        private readonly List<string>             present;
        private readonly List<string>   subjonctifImparfait;
        private readonly List<string>      subjonctifPresent;
        /// <summary>
        /// Extra endings, added after all the other lists with the same stem.
        /// </summary>
        private readonly List<string> defective;
        public VerbConjugation(string            baseVerb, int fixedVerbLength, List<string> infinitives,
                               List<string>      present,
                               List<string>        imparfait,
                               List<string>        futurSimple, List<string> passeSimple, List<string> subjonctifPresent,
                               List<string> subjonctifImparfait,
                               List<string> conditionnelPresent, List<string> imperatif, List<string> participePresent,
                               List<string> participePasse, List<string> defective)
        {
            this.baseVerb            = baseVerb;
            this.fixedVerbLength     = fixedVerbLength;
            this.infinitives         = infinitives;
            this.present             = present;
            this.imparfait           = imparfait;
            this.futurSimple         = futurSimple;
            this.passeSimple         = passeSimple;
            this.subjonctifPresent   = subjonctifPresent;
            this.subjonctifImparfait = subjonctifImparfait;
            this.conditionnelPresent = conditionnelPresent;
            this.imperatif           = imperatif;
            this.participePresent    = participePresent;
            this.participePasse      = participePasse;
            this.defective           = defective;
        }
        /// <summary>
        /// invPastPart chooses between adding only the first past participle ending and adding all
        /// of them; results go into outAllWords, which is shared with the caller.
        /// </summary>
        public void conjugate(int conjugationID, ISet<string> outAllWords, string verbInfinitive, bool invPastPart)
        {
            // For these four IDs the method adds nothing unless the infinitive contains "EO".
            if (conjugationID == 81  ||
                conjugationID == 82 ||
                conjugationID == 215   ||
                conjugationID == 225) // these are unchanging
            {
                if (!verbInfinitive.Contains("EO"))
                {
                    return;
                }
            }


            // With baseVerb "AIMER" and fixedVerbLength 3, two characters are cut, so "CHANTER" (7
            // letters) keeps its first 5 and gives the stem "CHANT".
            var baseTerm = TextTool.Substring(verbInfinitive, 0, verbInfinitive.Length - (baseVerb.Length - fixedVerbLength));
                
            foreach (var en in infinitives)
                WordDefinition.addWord(outAllWords, baseTerm        +en          );

            foreach (var en in present) {
                var form = baseTerm + en;

                // Present forms of one character or fewer are skipped; for example, an empty stem
                // with ending "A" gives "A", which is not added.
                if (form.Length > 1)
                    WordDefinition.addWord(outAllWords, form);
            }

            foreach (var en in imparfait)
                WordDefinition.addWord(outAllWords, baseTerm        +en        );
            

            foreach (var en in futurSimple)
                WordDefinition.addWord(outAllWords, baseTerm        +en        );

            foreach (var en in passeSimple)
                WordDefinition.addWord(outAllWords, baseTerm        +en        );

            foreach (var en in subjonctifPresent)
                WordDefinition.addWord(outAllWords, baseTerm        +en        );


            foreach (var en in subjonctifImparfait)
                WordDefinition.addWord(outAllWords, baseTerm        +en       );

            foreach (var en in conditionnelPresent)
                WordDefinition.addWord(outAllWords, baseTerm        +en        );
            
            foreach (var en in imperatif)
                WordDefinition.addWord(outAllWords, baseTerm        +en        );

            foreach (var en in participePresent)
                WordDefinition.addWord(outAllWords, baseTerm        +en            );


            // Only participePasse[0] is added here, and any further past participle endings are
            // ignored.
            if (invPastPart) // participePasse[0] is always the participle for inverted past participle (so that sublists are not required)
            {
                // Checks that the pattern registered under conjugationID has at most four past
                // participle endings.
                AssertTool.AssertIsTrue(VerbConjugations.getConjugation(conjugationID).participePasse.Count <= 4);
                WordDefinition.addWord(outAllWords, baseTerm + participePasse[0]);
            }

            else
            {
                foreach (var en in participePasse)
                    WordDefinition.addWord(outAllWords, baseTerm + en);
            }


            foreach (var en in defective)
                WordDefinition.addWord(outAllWords, baseTerm + en);
        }

        public string getBaseVerb()
        {
            return baseVerb;
        }
    }
}
