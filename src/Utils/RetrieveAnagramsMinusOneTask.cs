/*
 * Finds, on a background task started through TaskTool.RunTask, the anagrams left after taking one
 * letter out of a word, and hands the map to endAction. Each Execute makes its own
 * CancellationTokenSource and stores it in the property. The completion callback compares that
 * property with the source it captured, so a run replaced by a later Execute, or cancelled by
 * Cancel, never reaches endAction. Run polls IsCancelled between letters and stops early with a
 * partial map, which the callback then drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tools;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Anagrams of the word less one letter, grouped by the removed letter; letters giving no word
    /// are left out of the map.
    /// </summary>
    public class RetrieveAnagramsMinusOneTask
    {
        /// <summary>
        /// Source of the latest Execute; the callback of that run sets it back to null once it has
        /// finished with it.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }
        private bool IsCancelled => CancellationTokenSource != null && CancellationTokenSource.IsCancellationRequested;

        /// <summary>
        /// startAction runs at once on the calling thread, before the work is queued; errors are
        /// only logged and never reach endAction.
        /// </summary>
        public void Execute(Action startAction, Action<Dictionary<char, List<Pair<string, List<int>>>>> endAction, string baseWord)
        {
            startAction?.Invoke();

            var cancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource = cancellationTokenSource;
            TaskTool.RunTask(() => Run(baseWord), nameof(RetrieveAnagramsMinusOneTask), (taskErrorMessage, result) =>
            {
                // If a second Execute ("CHATS") started before the first ("CHAT") finished, the
                // first callback sees a different source and drops its map, so only the CHATS
                // result is delivered.
                if (CancellationTokenSource == cancellationTokenSource && !IsCancelled)
                {
                    if (string.IsNullOrWhiteSpace(taskErrorMessage))
                    {
                        endAction?.Invoke(result);
                    }
                    else
                    {
                        Debug.LogError($"{nameof(RetrieveAnagramsMinusOneTask)} error: " + taskErrorMessage);
                    }
                }

                // The captured source is always disposed, but the property is cleared only when it
                // still holds this run's source, leaving a newer run's source in place.
                cancellationTokenSource.Dispose();
                if (CancellationTokenSource == cancellationTokenSource)
                {
                    CancellationTokenSource = null;
                }
            }, cancellationTokenSource.Token);
        }

        private Dictionary<char, List<Pair<string, List<int>>>> Run(string baseWord)
        {
            var anagramsMap = new Dictionary<char, List<Pair<string, List<int>>>>();
            // Distinct tries a repeated letter once: "ALLO" tries A, L and O, three lookups rather
            // than four.
            foreach (var letter in baseWord.Distinct())
            {
                if (IsCancelled)
                {
                    // The partial map returned here is discarded by the callback, since
                    // IsCancelled is still true there.
                    break;
                }

                // Only the first occurrence is removed: "ALLO" without L gives "ALO", the same
                // letters whichever L goes.
                string remainingLetters = baseWord.Remove(baseWord.IndexOf(letter), 1);
                List<Pair<string, List<int>>> anagrams = WordsTool.GetSortedAnagrams(remainingLetters, false, 9);
                if (anagrams.Count > 0)
                {
                    anagramsMap.Add(letter, anagrams);
                }
            }

            return anagramsMap;
        }

        /// <summary>
        /// Only raises the flag; Run stops at its next letter check and the callback suppresses
        /// endAction.
        /// </summary>
        public void Cancel()
        {
            CancellationTokenSource?.Cancel();
        }
    }
}
