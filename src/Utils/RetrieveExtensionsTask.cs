/*
 * Finds dictionary words formed by adding 1 to 5 letters in front of or behind a base word, on a
 * background task. The result is a table keyed by the number of added letters, each value an
 * alphabetically sorted list. It uses the same latest-run-wins pattern as the anagram task: each
 * Execute installs a new token source, and only the run whose source is still current and not
 * cancelled delivers to endAction. Errors are logged with a front or back task name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dawg;
using Tools;
using UnityEngine;

namespace Utils
{
    public class RetrieveExtensionsTask
    {
        private CancellationTokenSource CancellationTokenSource { get; set; }
        private bool IsCancelled => CancellationTokenSource != null && CancellationTokenSource.IsCancellationRequested;
        
        private const int MaxExtensionLettersNumber = 5;
        
        public void  Execute(Action startAction, Action<Dictionary<int, List<string>>> endAction, string baseWord, bool isFrontExtensions)
        {
            startAction?.Invoke();

            var cancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource = cancellationTokenSource;
            TaskTool.RunTask(() => Run(baseWord, isFrontExtensions), $"Retrieve{(isFrontExtensions ? "Front" : "Back")}ExtensionsTask", (taskErrorMessage, result) =>
            {
                // A run replaced by a later Execute, or one that was cancelled, has its result
                // dropped.
                if (CancellationTokenSource == cancellationTokenSource && !IsCancelled)
                {
                    if (string.IsNullOrWhiteSpace(taskErrorMessage))
                    {
                        endAction?.Invoke(result);
                    }
                    else
                    {
                        Debug.LogError($"Retrieve{(isFrontExtensions ? "Front" : "Back")}ExtensionsTask error: " + taskErrorMessage);
                    }
                }
                
                cancellationTokenSource.Dispose();
                if (CancellationTokenSource == cancellationTokenSource)
                {
                    CancellationTokenSource = null;
                }
            }, cancellationTokenSource.Token);
        }
        
        private Dictionary<int, List<string>> Run(string baseWord, bool isFrontExtensions)
        {
            Dictionary<int, List<string>> extensionsTable = new Dictionary<int, List<string>>();
            // Cancellation is checked only between lengths, so a search already running for one
            // length finishes first.
            for (int i = 1; i <= MaxExtensionLettersNumber && !IsCancelled; i++)
            {
                IEnumerable<string> foundWords = isFrontExtensions ? 
                                                                   WordsList.GetPossibleWordsFrontExtended(baseWord, i, 9, VocLevel.ADULT)  :
                                                                   WordsList.GetPossibleWordsBackExtended(baseWord, i, 9, VocLevel.ADULT) ;
                // Lengths with no matching words get no key, so the keys can have gaps, for
                // example only 1 and 3.
                if (foundWords.Any())
                {
                    List<string> wordList = foundWords.ToList();
                    wordList.Sort();
                    extensionsTable.Add(i, wordList);
                }
            }
            
            return extensionsTable;
        }

        public void Cancel()
        {
            CancellationTokenSource?.Cancel();
        }
    }
}
