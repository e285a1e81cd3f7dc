/*
 * Every read of AllValues builds a new list of all ClueType values, ordered by underlying value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils {
    public static class ClueTypeHelper {
        public static List<ClueType> AllValues => Enum.GetValues(typeof(ClueType)).Cast<ClueType>().ToList();
    }
}
