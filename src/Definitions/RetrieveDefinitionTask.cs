/*
 * Fetches the decorated definition of a word on a background task and hands the outcome back
 * through a callback. Each Execute stores a fresh cancellation source, so a later Execute or a
 * Cancel makes the earlier callback skip its result. An earlier run is not stopped by a later
 * Execute; only its result is dropped.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Modal;
using Tools;
using UnityEngine;

namespace Definitions {
    public class RetrieveDefinitionTask {
        private CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// True only while a source is stored and cancellation has been requested on it.
        /// </summary>
        private bool IsCancelled => CancellationTokenSource is {IsCancellationRequested: true};

        /// <param name="retrievedAction">Peut être <c>null</c>, auquel cas le toast de notification d'erreur ne peut pas se montrer (dans le cas où les mots ne sont pas reconnus)</param>
        public void Execute(string baseWord, Action<string, string> retrievedAction) {
            var cancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource = cancellationTokenSource;

            TaskTool.RunTaskAsync(
                () => Run(baseWord),
                nameof(RetrieveDefinitionTask),
                (taskErrorMessage, result) => {
                    // Acts only if this run's source is still the current one and was not
                    // cancelled. A non-null second item is shown as a toast and takes precedence;
                    // otherwise a non-null first item goes to retrievedAction.
                    if (CancellationTokenSource == cancellationTokenSource && !IsCancelled) {
                        if (string.IsNullOrWhiteSpace(taskErrorMessage)) {
                            if (result.Item2 != null) {
                                ToastManagerLocator.Get().ShowToast(result.Item2);
                            } else if (result.Item1 != null) {
                                retrievedAction?.Invoke(baseWord, result.Item1);
                            }
                        } else {
                            Debug.LogError($"{nameof(RetrieveDefinitionTask)} error: {taskErrorMessage}");
                        }
                    }

                    // The source is always disposed, but the property is cleared only if no later
                    // Execute has replaced it, so a newer run keeps its own source.
                    cancellationTokenSource.Dispose();
                    if (CancellationTokenSource == cancellationTokenSource) {
                        CancellationTokenSource = null;
                    }
                },
                cancellationTokenSource.Token
            );
        }

        private static async Task<Tuple<string, string>> Run(string baseWord) {
            return await CheckWordModal.GetDecoratedDefinition(true, baseWord);
        }

        public void Cancel() {
            CancellationTokenSource?.Cancel();
        }
    }
}
