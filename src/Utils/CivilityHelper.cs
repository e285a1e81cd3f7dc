/*
 * Converts Civility values to display text, to the value sent to the server, and back from display
 * text.
 */
using System;
using System.Linq;

namespace Utils {
    public static class CivilityHelper {
        public static string GetStrFromCivility(Civility civility) {
            switch (civility) {
                case Civility.EMPTY: {
                    return "";
                }
                case Civility.M: {
                    return "M";
                }
                case Civility.MME: {
                    return "Mme";
                }
                case Civility.OTHER: {
                    return "Autre";
                }
                default: {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// EMPTY and OTHER both map to an empty value here, so the server value cannot tell them
        /// apart. MME is sent in upper case, unlike its display text.
        /// </summary>
        public static string GetServerValueFromCivility(Civility civility) {
            switch (civility) {
                case Civility.EMPTY:
                case Civility.OTHER: {
                    return "";
                }
                case Civility.M: {
                    return "M";
                }
                case Civility.MME: {
                    return "MME";
                }
                default: {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Matches against the display strings only, case-sensitively. "Mme" gives MME, while "MME"
        /// or any unknown text gives default(Civility), the enum's zero value.
        /// </summary>
        public static Civility GetCivilityFromStr(string civilityStr) {
            return Enum.GetValues(typeof(Civility)).Cast<Civility>().FirstOrDefault(civility => (GetStrFromCivility(civility).Equals(civilityStr)));
        }
    }
}
