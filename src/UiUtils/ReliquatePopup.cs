/*
 * Fills a popup that summarises the remaining letter pool. UpdateReliquate splits the pool into
 * three per-letter count dictionaries: vowels, consonants that are not expensive, and expensive
 * letters. GetLettersStrFromDict turns each dictionary into a compact sorted string. The vowel and
 * consonant totals come separately from LettersHelper, and jokers are shown as one '?' each.
 */
using Board;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace UiUtils
{
    public class ReliquatePopup : MobilePopup
    {
        public TMP_Text vowelsNumberText;
        public TMP_Text vowelsText;
        public TMP_Text consonantsNumberText;
        public TMP_Text consonantsText;
        public TMP_Text jokersText;
        public TMP_Text expensiveLettersText;

        /// <summary>
        /// Rebuilds every text field from scratch on each call, so an empty pool leaves the lists
        /// blank and the totals set to whatever LettersHelper returns for it.
        /// </summary>
        public void UpdateReliquate(List<char> lettersPull)
        {
            Dictionary<char, int> vowelsDict = new Dictionary<char, int>();
            Dictionary<char, int> consonantsDict = new Dictionary<char, int>();
            Dictionary<char, int> expensiveLettersDict = new Dictionary<char, int>();

            int vowelsNumberInPull = LettersHelper.GetVowelsNumber(lettersPull, false, true);
            int consonantsNumberInPull = LettersHelper.GetConsonantsNumber(lettersPull, false);

            foreach (var vowel in lettersPull.Where(letter => LettersHelper.IsVowel(letter, false)))
            {
                // TryAdd returns false when the letter is already a key, so the existing count is
                // incremented instead; the first occurrence starts at 1.
                if (!vowelsDict.TryAdd(vowel, 1))
                {
                    vowelsDict[vowel]++;
                }
            }
            // Expensive consonants are excluded here so they appear only in the expensive-letters
            // list.
            foreach (var consonant in lettersPull.Where(letter => LettersHelper.IsConsonant(letter) && !LettersHelper.IsExpensiveLetter(letter)))
            {
                if (!consonantsDict.TryAdd(consonant, 1))
                {
                    consonantsDict[consonant]++;
                }
            }
            // This filter checks only the expensive test, so it collects expensive letters
            // whatever their vowel or consonant status.
            foreach (var expensiveLetter in lettersPull.Where(LettersHelper.IsExpensiveLetter))
            {
                if (!expensiveLettersDict.TryAdd(expensiveLetter, 1))
                {
                    expensiveLettersDict[expensiveLetter]++;
                }
            }

            var vowelsStr = GetLettersStrFromDict(vowelsDict);
            var consonantsStr = GetLettersStrFromDict(consonantsDict);
            var expensiveLettersStr = GetLettersStrFromDict(expensiveLettersDict);
            // For example, two jokers in the pool give the string "??".
            var jokersStr = new string('?', LettersHelper.GetJokersNumber(lettersPull));

            vowelsNumberText.text = vowelsNumberInPull.ToString();
            vowelsText.text = vowelsStr;
            consonantsNumberText.text = consonantsNumberInPull.ToString();
            consonantsText.text = consonantsStr;
            jokersText.text = jokersStr;
            expensiveLettersText.text = expensiveLettersStr;
        }

        private static string GetLettersStrFromDict(Dictionary<char, int> lettersNumberDict)
        {
            var lettersStr = "";
            var lettersList = lettersNumberDict.Keys.ToList(); lettersList.Sort();
            foreach(var letter in lettersList)
            {
                if (lettersNumberDict[letter] > 1)
                {
                    lettersStr += lettersNumberDict[letter].ToString() + letter;
                }
                else
                {
                    lettersStr += letter.ToString();
                }
                // Keys are unique, so only the final letter matches Last() and gets no trailing
                // space.
                if (!letter.Equals(lettersList.Last()))
                {
                    lettersStr += " ";
                }
            }
            return lettersStr;
        }
    }
}
