/*
 * Runs an anagram lookup for a word on a background task and passes the sorted result to
 * endAction. Each Execute creates a new token source and keeps it as the current one. The
 * completion callback delivers only if its own source is still current and not cancelled, so an
 * older run never overwrites a newer one. Errors are logged instead of delivered. The callback
 * always disposes its source and clears the field only if it still holds that source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Tools;
using UnityEngine;

namespace Utils
{
    public class RetrieveAnagramsTask
    {
        private CancellationTokenSource CancellationTokenSource { get; set; }
        private bool IsCancelled => CancellationTokenSource != null && CancellationTokenSource.IsCancellationRequested;
        
        public void  Execute(Action startAction, Action<List<Pair<string, List<int>>>> endAction, string baseWord)
        {
            startAction?.Invoke();

            var cancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource = cancellationTokenSource;
            TaskTool.RunTask(() => Run(baseWord), $"{nameof(RetrieveAnagramsTask)}", (taskErrorMessage, result) =>
            {
                // If Execute ran again before this run finished, the field holds the newer source,
                // so this result is dropped.
                if (CancellationTokenSource == cancellationTokenSource && !IsCancelled)
                {
                    if (string.IsNullOrWhiteSpace(taskErrorMessage))
                    {
                        endAction?.Invoke(result);
                    }
                    else
                    {
                        Debug.LogError($"{nameof(RetrieveAnagramsTask)} error: " + taskErrorMessage);
                    }
                }
                
                // Disposed whether or not the result was delivered. A newer run's source is left
                // in place.
                cancellationTokenSource.Dispose();
                if (CancellationTokenSource == cancellationTokenSource)
                {
                    CancellationTokenSource = null;
                }
            }, cancellationTokenSource.Token);
        }
        
        private static List<Pair<string, List<int>>> Run(string baseWord)
        {
            return WordsTool.GetSortedAnagrams(baseWord, true, 9);
        }

        public void Cancel()
        {
            CancellationTokenSource?.Cancel();
        }
    }
}
