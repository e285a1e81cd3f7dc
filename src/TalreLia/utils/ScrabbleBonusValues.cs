/*
 * Maps a count of played letters to a bonus in points and an enabled flag, and converts the map to
 * and from text. In the text, entries are separated by '-', each entry is letters;points, and a
 * leading '!' marks a disabled entry, e.g. "7;50-!8;75". The defaults cover 7 to 10 letters at 50
 * points plus 25 for each letter above 7. ParseAndFill and BuildFromSimplifiedValues add missing
 * default entries as disabled. Several text and comparison methods take a maximum letter count and
 * skip keys above it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Tools;
using Utils;

namespace TalreLia.utils
{
    [Serializable]
    public class ScrabbleBonusValues
    {
        const char MAIN_SEPARATOR = '-';
        const char SUB_SEPARATOR = ';';
        const char IS_DISABLED_CHAR = '!';
        
        /// <summary>
        /// Leaves Dictionary null until it is assigned.
        /// </summary>
        public ScrabbleBonusValues()
        {
            
        }
        
        /// <summary>
        /// An empty string gives an empty map. Each entry is split on ';', int.Parse throws on a
        /// non-numeric part, and a repeated letter count throws from Dictionary.Add. For example,
        /// "!8;75" is stored as key 8 with (75, false).
        /// </summary>
        public static ScrabbleBonusValues Parse(string text)
        {
            var scrabbleBonusValues = new Dictionary<int, Pair<int, bool>>();
            if (text.Any())
            {
                var slices = text.Split(MAIN_SEPARATOR);
                AssertTool.AssertIsTrue(slices.Any());
                foreach (var slice in slices)
                {
                    var keyValueSlices = slice.Split(SUB_SEPARATOR);
                    AssertTool.AssertIsTrue(keyValueSlices.Length == 2);
                    bool isEnabled = !keyValueSlices[0][0].Equals(IS_DISABLED_CHAR);
                    int key = int.Parse(isEnabled ? keyValueSlices[0] : keyValueSlices[0].Substring(1));
                    scrabbleBonusValues.Add(key, new Pair<int, bool>(int.Parse(keyValueSlices[1]), isEnabled));
                }
            }
            return new ScrabbleBonusValues(scrabbleBonusValues);
        }

        public ScrabbleBonusValues(Dictionary<int, Pair<int, bool>> scrabbleBonusValues) {
            Dictionary = scrabbleBonusValues;
        }

        [JsonProperty("Dictionary")]
        public Dictionary<int, Pair<int, bool> > Dictionary { set; get; }
        
        [JsonIgnore]
        public static ScrabbleBonusValues DefaultAllBonusValue => Parse(DefaultAllBonusTextValue);
        
        [JsonIgnore]
        public static string DefaultAllBonusTextValue
        {
            // Builds "7;50-8;75-9;100-10;125", with the separator written before each entry after
            // the first.
            get
            {
                string text = "";
                for (int i = 7; i <= 10; i++)
                {
                    text += (i > 7 ? MAIN_SEPARATOR.ToString() : "") + i + SUB_SEPARATOR + GetDefaultBonus(i);
                }
                return text;
            }
        }

        /// <summary>
        /// Keeps keys up to maxPlayedLettersNumber and turns a disabled entry into 0 points; e.g. a
        /// disabled 8 entry becomes 8:0.
        /// </summary>
        public Dictionary<int, int> GetSimplifiedValues(int maxPlayedLettersNumber)
        {
            var bonusValues = new Dictionary<int, int>();
            foreach (var data in Dictionary)
            {
                int lettersNumber = data.Key;
                if (lettersNumber <= maxPlayedLettersNumber)
                {
                    bonusValues.Add(lettersNumber, data.Value.second ? data.Value.first : 0);
                }
            }

            return bonusValues;
        }
        
        public string GetBonusText(int maxPlayedLettersNumber) {
            string result = "";
            
            var bonusDataKeyValues = new List<int>(Dictionary.Keys);
            bonusDataKeyValues.Sort();
            
            // kMax is the last sorted index to write. Capping it at maxPlayedLettersNumber minus
            // the smallest key relies on keys being consecutive. E.g. keys 7 to 10 with a maximum
            // of 8 give kMax = min(3, 1) = 1, so only 7 and 8 are written. An empty map gives -1
            // and an empty string.
            int kMax = bonusDataKeyValues.Any() ? Math.Min(bonusDataKeyValues.Count - 1, maxPlayedLettersNumber - bonusDataKeyValues[0]) : -1;
            for (int i = 0; i <= kMax; i++) {
                int bonusKey = bonusDataKeyValues[i];
                result += (Dictionary[bonusKey].second ? Dictionary[bonusKey].first.ToString() : "0") + (i < kMax ? "-" : "");
            }

            return result;
        }

        static int GetDefaultBonus(int lettersNumber) {
            // E.g. 9 letters gives 50 + 2 * 25 = 100.
            return 50 + ((lettersNumber - 7) * 25);
        }

        /// <summary>
        /// Writes every entry in ascending key order in the form Parse reads, with '!' before
        /// disabled keys, so Parse on the result rebuilds the same map.
        /// </summary>
        public override string ToString() {
            var keys = new List<int>(Dictionary.Keys);
            keys.Sort();
            string text = "";
            for (int i = 0; i < keys.Count; ++i) {
                var key = keys[i];
                text += (!Dictionary[key].second ? IS_DISABLED_CHAR.ToString() : "") + key + SUB_SEPARATOR + Dictionary[key].first + (i < keys.Count - 1 ? MAIN_SEPARATOR.ToString() : "");
            }
            return text;
        }
        
        public string ToDisplayableString(int maxPlayedLettersNumber) {
            var keys = new List<int>(Dictionary.Keys);
            keys.Sort();
            string text = "";
            bool isFirst = true;
            // Only enabled keys up to the maximum are listed, joined with ", ", each as
            // letters/points with the points passed through HandlePlural.
            foreach (int lettersNumber in keys.Where(lettersNumber => lettersNumber <= maxPlayedLettersNumber && Dictionary[lettersNumber].second)) {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    text += ", ";
                }
                text += lettersNumber + "/" + Dictionary[lettersNumber].first.HandlePlural("pt");
            }
            return text;
        }

        /// <summary>
        /// Every given entry is enabled, and default keys that are not given are added as disabled
        /// with their default points. E.g. {7:40} becomes 7 enabled at 40 plus 8, 9 and 10 disabled
        /// at 75, 100 and 125.
        /// </summary>
        public static ScrabbleBonusValues BuildFromSimplifiedValues(Dictionary<int, int> scrabbleBonusValues)
        {
            var completeBonusValues = new Dictionary<int, Pair<int, bool>>();
            
            foreach (var data in scrabbleBonusValues)
            {
                completeBonusValues.Add(data.Key, new Pair<int, bool>(data.Value, true));
            }
            
            foreach (var data in DefaultAllBonusValue.Dictionary)
            {
                int lettersNumber = data.Key;
                if (!completeBonusValues.ContainsKey(lettersNumber))
                {
                    completeBonusValues.Add(lettersNumber, new Pair<int, bool>(data.Value.first, false));
                }
            }
            
            return new ScrabbleBonusValues(completeBonusValues);
        }

        /// <summary>
        /// Key counts must match. After that only keys up to maxComparedKey are compared; the
        /// override passes 10, the highest default key.
        /// </summary>
        public bool Equals(object o, int maxComparedKey) {
            if (ReferenceEquals(this, o)) return true;
            if (o == null || GetType() != o.GetType()) return false;

            var rhs = (ScrabbleBonusValues) o;

            if (rhs.Dictionary.Keys.Count != Dictionary.Keys.Count) return false;
            foreach (int key in Dictionary.Keys)
            {
                if (key <= maxComparedKey)
                {
                    if (!rhs.Dictionary.Keys.Contains(key))
                    {
                        return false;
                    }

                    if (!rhs.Dictionary[key].Equals(Dictionary[key]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override bool Equals(object o)
        {
            return Equals(o, 10);
        }
        
        public override int GetHashCode()
        {
            // effective Java checksum
            int hash = 0;
            // Keys are sorted so the hash does not depend on the dictionary's enumeration order.
            var keys = new List<int>(Dictionary.Keys);
            keys.Sort();
            foreach (var key in keys)
            {
                hash += 31 * hash + key.GetHashCode();
                hash += 31 * hash + Dictionary[key].GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key, as IsBonusEnabled does; DoesBonusExist
        /// can be checked first.
        /// </summary>
        public int GetBonus(int lettersNumber)
        {
            return Dictionary[lettersNumber].first;
        }

        public bool IsBonusEnabled(int playedLettersNumber) {
            return Dictionary[playedLettersNumber].second;
        }

        public bool DoesBonusExist(int lettersNumber)
        {
            return Dictionary.ContainsKey(lettersNumber);
        }
        
        /// <summary>
        /// Uses the same kMax cut as GetBonusText but leaves out disabled entries instead of
        /// writing 0. Reading keys[0] needs a non-empty map.
        /// </summary>
        public string ToFileString(int maxPlayedLetters) {
            var keys = new List<int>(Dictionary.Keys);
            keys.Sort();
            string result = "";
            int kMax = Math.Min(keys.Count - 1, maxPlayedLetters - keys[0]);
            for (int i = 0; i <= kMax; ++i) {
                int key = keys[i];
                if (Dictionary[key].second) {
                    result += (result.Any() ? MAIN_SEPARATOR.ToString() : "");
                    result += key + SUB_SEPARATOR.ToString() + Dictionary[key].first.ToString();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Parses the text, then adds any default key it lacks as disabled with its default points.
        /// A string that lists only enabled entries, as ToFileString writes, therefore comes back
        /// with keys 7 to 10 present.
        /// </summary>
        public static ScrabbleBonusValues ParseAndFill(string bonusString)
        {
            var scrabbleBonusValues = Parse(bonusString);
            var defaultBonusValue = DefaultAllBonusValue;
            foreach (int lettersNumber in defaultBonusValue.Dictionary.Keys)
            {
                if (!scrabbleBonusValues.DoesBonusExist(lettersNumber))
                {
                    scrabbleBonusValues.Dictionary.Add(lettersNumber, new Pair<int,bool>(defaultBonusValue.Dictionary[lettersNumber].first, false));
                }
            }

            return scrabbleBonusValues;
        }
    }
}
