/*
 * Holds the conjugation data of one verb entry and turns it into a short French dictionary label.
 * The public parse reads a six-field, underscore-separated record into an instance. The private
 * parse builds one from an infinitive, a defective flag, dotted conjugation numbers and a
 * free-text note. ToDefString joins the pieces from getConjTypeStr and getDefinedConjugationsStr
 * with the base words that VerbConjugations.getBaseWord gives for each conjugation ID. conjugate
 * passes the forms of a defective verb into a word set through WordDefinition.addWord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tools;

namespace Definitions
{
public class VerbType
{

    /// <summary>
    /// Numbers passed to VerbConjugations.getBaseWord when rendering. parseConjugationIDs returns
    /// an empty list, not null, when the record has none.
    /// </summary>
    private readonly List<int> verbConjugationIDs;
    private readonly bool isPastPartInvariable;
    private readonly bool isDefective;
    /// <summary>
    /// Text shown after " mais " in the invariable past participle label, or null when there is
    /// none.
    /// </summary>
    private readonly String ppiButLinksTo;
    /// <summary>
    /// Forms a defective verb keeps, with the infinitive first, or null when none are listed.
    /// ToDefString asserts it is null whenever conjugation IDs exist.
    /// </summary>
    private readonly List<String> definedConjugations;


    /// <summary>
    /// Chains to the full constructor with a null description, so instances built this way never
    /// print a parenthesised note in ToDefString.
    /// </summary>
    private VerbType(List<int> verbConjugationIDs_, bool isPastPartInvariable_, bool isDefective_, String ppiButLinksTo_,
            List<String> definedConjugations_): this(verbConjugationIDs_, isPastPartInvariable_, isDefective_, ppiButLinksTo_, null, definedConjugations_) {}

    private VerbType(List<int> verbConjugationIDs_, bool isPastPartInvariable_, bool isDefective_, String ppiButLinksTo_,
            String describeIForm_, List<String> definedConjugations_)
    {
        verbConjugationIDs = verbConjugationIDs_;
        isPastPartInvariable = isPastPartInvariable_;
        isDefective = isDefective_;
        ppiButLinksTo = ppiButLinksTo_;
        DescribeIForm = describeIForm_;
        definedConjugations = definedConjugations_;
    }

    /// <summary>
    /// Extra note that ToDefString appends in parentheses after the conjugation list. Only the
    /// six-field parse sets it.
    /// </summary>
    private String DescribeIForm { get; }

    private List<int> getVerbConjugationIDs()
    {
        return verbConjugationIDs;
    }

    private bool isPastParticipleInvariable()
    {
        return isPastPartInvariable;
    }

    private bool IsDefective()
    {
        return isDefective;
    }

    private static VerbType parse(String verbInfinitive, bool isDefective, List<String> verbConjugationsStr_, String additionalInfo)
    {
        // A verb must name at least one conjugation unless it is defective.
        AssertTool.AssertIsTrue(verbConjugationsStr_.Any() || isDefective);
        var verbConjugationIDs = new List<int>();
        foreach (var verbConjugationStr in verbConjugationsStr_)
        {
            // Dots are removed before parsing, so "1.2" becomes 12.
            verbConjugationIDs.Add(int.Parse(verbConjugationStr.Replace(".", "")));
        }
        List<String> definedConjugations = null;
        String pastPartInvariable = null;
        bool isPastPartInvariable = false;
        if (additionalInfo != null)
        {
            // A comma marks a list of remaining forms. Each form is uppercased and stored after
            // the infinitive.
            if (additionalInfo.Contains(","))
            {
                definedConjugations = new List<String>();
                definedConjugations.Add(verbInfinitive);
                // Splitting is on ", ", so a comma with no space after it stays inside a part. For
                // example, "a, b" gives [infinitive, "A", "B"], which passes the more-than-two
                // check.
                foreach (String s in additionalInfo.Split(new []{", "}, StringSplitOptions.None))
                {
                    definedConjugations.Add(s.ToUpper());
                }
                AssertTool.AssertIsTrue(definedConjugations.Count > 2);
                logPPI("VERB HAS DEF CONJ: ", verbInfinitive);
            } else if (additionalInfo.Equals("Ne s'emploie qu'à l'infinitif"))
            {
                definedConjugations = new List<String>();
                definedConjugations.Add(verbInfinitive);
                logPPI("VERB HAS ONLY INF: ", verbInfinitive);
            } else if (additionalInfo.Contains("Seule autre forme : "))
            {
                definedConjugations = new List<String>();
                definedConjugations.Add(verbInfinitive);
                // The note must hold exactly one " : ", which makes the single remaining form
                // splits[1].
                var splits = additionalInfo.Split(new []{" : "}, StringSplitOptions.None);
                AssertTool.AssertIsTrue(splits.Length == 2);
                definedConjugations.Add(splits[1].ToUpper());
                logPPI("VERB HAS 1 FORM: ", verbInfinitive);
            } else
            {
                // Any other note marks the past participle invariable, and this is only accepted
                // when conjugation IDs are present.
                AssertTool.AssertIsTrue(verbConjugationIDs.Any());
                isPastPartInvariable = true;
                var mais = additionalInfo.IndexOf("mais", StringComparison.OrdinalIgnoreCase);
                if (mais > -1)
                {
                    // The text after "mais " becomes the linked form. For "x mais y", IndexOf
                    // gives 2 and Substring(7) gives "y". The search ignores case, so "Mais" also
                    // matches.
                    pastPartInvariable = additionalInfo.Substring(mais + "mais ".Length);
                } else
                {
                    logPPI("VERB HAS PPI: ", verbInfinitive);
                }
            }
        } else if (isDefective)
        {
            logPPI("VERB HAS DEF CONJ: ", verbInfinitive);
        }
        return new VerbType(verbConjugationIDs, isPastPartInvariable, isDefective, pastPartInvariable, definedConjugations);
    }

    private static void logPPI(String log, String verbInfinitive)
    {
        
    }

    /// <summary>
    /// Requires a defective verb with at least one listed form, and adds every form to the set in
    /// normalized form.
    /// </summary>
    private void conjugate(ISet<String> outAllWords)
    {
        AssertTool.AssertIsTrue(IsDefective());
        AssertTool.AssertIsTrue(definedConjugations != null && definedConjugations.Any());
        foreach (var s in definedConjugations)
        {
            WordDefinition.addWord(outAllWords, s);
        }
    }

    private List<String> getDefinedConjugations()
    {
        return definedConjugations;
    }

    /// <summary>
    /// Empty input yields null. Otherwise the record must have six '_'-separated fields:
    /// conjugation IDs, defined forms, linked form, description, and two flags where only "1" means
    /// true. The description field feeds DescribeIForm.
    /// </summary>
    public static VerbType parse(String s)
    {
        if (!s.Any())
        {
            return null;
        }
        String[] split = s.Split('_');
        AssertTool.AssertIsTrue(split.Length == 6);
        List<int> conjugationId = parseConjugationIDs(split[0]);
        List<String> definedConjugations = parseDefinedConjugations(split[1]);
        // Empty optional fields become null, which the null checks in getConjTypeStr and
        // ToDefString depend on.
        String ppiButLinksTo = split[2].Any() ? split[2] : null;
        String additionalInfo = split[3].Any() ? split[3] : null;
        bool isPastParticipleInvariable = split[4].Equals("1");
        bool isDefective = split[5].Equals("1");
        return new VerbType(conjugationId, isPastParticipleInvariable, isDefective, ppiButLinksTo, additionalInfo, definedConjugations);
    }

    private static List<int> parseConjugationIDs(String s)
    {
        var conjugationIDs = new List<int>();
        if (s.Any())
        {
            String[] split = s.Split('-');
            // "12-40" gives [12, 40], and an empty field gives an empty list. int.Parse throws on
            // a part that is not a number.
            conjugationIDs.AddRange(split.Select(int.Parse));
        }
        return conjugationIDs;
    }

    private static List<String> parseDefinedConjugations(String s)
    {
        // Returns null rather than an empty list, which ToDefString's AssertNull and
        // getDefinedConjugationsStr's null check expect.
        if (!s.Any())
        {
            return null;
        }
        return s.Split('-').ToList();
    }

    public override bool Equals(object o) {
        // Compares field by field, treating two nulls as equal. This matches the fields and order
        // used by GetHashCode.
        if (this == o) return true;
        if (!(o is VerbType)) return false;
        VerbType verbType = (VerbType) o;
        if (isPastPartInvariable != verbType.isPastPartInvariable) return false;
        if (isDefective != verbType.isDefective) return false;
        if (verbConjugationIDs != null ? !verbConjugationIDs.Equals(verbType.verbConjugationIDs) : verbType.verbConjugationIDs != null)
            return false;
        if (ppiButLinksTo != null ? !ppiButLinksTo.Equals(verbType.ppiButLinksTo) : verbType.ppiButLinksTo != null)
            return false;
        if (DescribeIForm != null ? !DescribeIForm.Equals(verbType.DescribeIForm) : verbType.DescribeIForm != null)
            return false;
        return definedConjugations != null ? definedConjugations.Equals(verbType.definedConjugations) : verbType.definedConjugations == null;
    }

    public override int GetHashCode() {
        // Folds the fields in the same order as Equals, multiplying by 31 at each step and
        // counting null as 0.
        int result = verbConjugationIDs != null ? verbConjugationIDs.GetHashCode() : 0;
        result = 31 * result + (isPastPartInvariable ? 1 : 0);
        result = 31 * result + (isDefective ? 1 : 0);
        result = 31 * result + (ppiButLinksTo != null ? ppiButLinksTo.GetHashCode() : 0);
        result = 31 * result + (DescribeIForm != null ? DescribeIForm.GetHashCode() : 0);
        result = 31 * result + (definedConjugations != null ? definedConjugations.GetHashCode() : 0);
        return result;
    }

    /// <summary>
    /// With IDs [3, 7] whose base words are A and B, an invariable past participle linked to "y",
    /// and no description, the result is "v. (p.p. inv. mais y) [cj. A ou B]".
    /// </summary>
    public String ToDefString() {
        String str = ("v.") + getConjTypeStr();
        if (verbConjugationIDs.Any()) {
            AssertTool.AssertNull(getDefinedConjugations());
            str += (" [cj. ");
            for (int i = 0; i < verbConjugationIDs.Count; i++) {
                int documentID = verbConjugationIDs[i];
                String s;
                s = VerbConjugations.getBaseWord(documentID);
                str += ((i > 0 ? " ou " : "") + s);
            }
            str += ("]");
            if (DescribeIForm != null) {
                str += (" (" + DescribeIForm + ")");
            }
        }
        return str;
    }

    /// <summary>
    /// The defective part always comes before the invariable-participle part when both flags are
    /// set.
    /// </summary>
    private String getConjTypeStr() {
        String conjStr = "";
        if (IsDefective()) {
            conjStr += (" déf." + getDefinedConjugationsStr());
        }
        if (isPastParticipleInvariable()) {
            conjStr += (" (p.p. inv." + (ppiButLinksTo != null ? " mais " + ppiButLinksTo : "") + ")");
        }
        return conjStr;
    }

    /// <summary>
    /// One form means the verb is used only in the infinitive. Two forms means the second form is
    /// named. Three or more means all of them are listed, infinitive included, lowercased and
    /// joined by ", ".
    /// </summary>
    private String getDefinedConjugationsStr() {
        if (getDefinedConjugations() == null || !getDefinedConjugations().Any()) {
            return "";
        }
        if (getDefinedConjugations().Count == 1) {
            return " (ne s'emploie qu'à l'infinitif)";
        }
        if (getDefinedConjugations().Count == 2) {
            return " (seule autre forme : " + getDefinedConjugations()[1].ToLower() + ")";
        }
        String str = " (";
        for (int i = 0; i < getDefinedConjugations().Count; i++) {
            str += ((i > 0 ? ", " : "") + getDefinedConjugations()[i].ToLower());
        }
        str += (")");
        return str;
    }
}
}
