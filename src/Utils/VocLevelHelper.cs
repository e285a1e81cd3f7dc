/*
 * Turns a VocLevel into the French label shown to the user, either the full word or a dotted
 * abbreviation when compact is set.
 */
namespace Utils
{
    public static class VocLevelHelper
    {
        /// <summary>
        /// French name of the vocabulary level; compact gives the short form.
        /// </summary>
        public static string GetDisplayName(VocLevel vocLevel, bool compact)
        {
            switch (vocLevel)
            {
                case VocLevel.CHILD:
                    return compact ? "Enf." : "Enfant";
                case VocLevel.TEENAGER:
                    return compact ? "Ado." : "Adolescent";
                case VocLevel.ADULT:
                    return compact ? "Adu." : "Adulte";
                case VocLevel.NOT_SPECIFIED:
                    return compact ? "N.P." : "Non précisé";
                default:
                    // Any value with no case above, such as a member added later, shows its enum
                    // identifier whether or not compact is set.
                    return vocLevel.ToString();
            }
        }
    }
}
