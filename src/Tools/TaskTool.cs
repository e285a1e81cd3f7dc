using System;
using System.Threading;
using System.Threading.Tasks;
using Platforms;
using Utils;

namespace Tools
{
	public static class TaskTool
	{
		public const string CANCELED_TASK_STR = "Tâche annulée";
		/// <summary>
		/// Exécute un délégué dans un contexte asynchrone, puis retourne sur le thread principal
		/// en fournissant le résultat et une chaîne d’erreurs (null en cas de succès).
		/// </summary>
		public static void RunTask<T>(
			Func<T>              runFunc,
			string               identifier,
			Action<string, T>   endAction,
			CancellationToken    token = default)
		{
			// The continuation runs on the thread pool with no token, so it still runs after
			// cancellation and reports it.
			Task
				.Run(runFunc, token)
				.ContinueWith(task => HandleTaskResult(task, identifier, endAction), 
					CancellationToken.None,
					TaskContinuationOptions.None,
					TaskScheduler.Default);
		}
		/// <summary>
		/// Exécute un délégué dans un contexte asynchrone, puis retourne sur le thread principal
		/// en fournissant le résultat et une chaîne d’erreurs (null en cas de succès).
		/// </summary>
		public static void RunTaskAsync<T>(
			Func<Task<T>>              runFunc,
			string               identifier,
			Action<string, T>   endAction,
			CancellationToken    token = default)
		{
			// Only the start of runFunc can be cancelled by the token; once running, cancellation
			// depends on runFunc itself.
			Task
				.Run(async () => await runFunc.Invoke(), token)
				.ContinueWith(task => HandleTaskResult(task, identifier, endAction), 
					CancellationToken.None,
					TaskContinuationOptions.None,
					TaskScheduler.Default);
		}

		/// <summary>
		/// Gère le résultat de la tâche et l’exécution du callback sur le thread principal.
		/// </summary>
		private static void HandleTaskResult<T>(Task<T> task, string identifier, Action<string, T> endAction)
		{
			string errorMessage = null;
			T      result       = default;

			// A token cancelled before Task.Run starts marks the task canceled instead of faulted.
			if (task.IsCanceled)
			{
				errorMessage = CANCELED_TASK_STR;
				Logger.Log($"{identifier} error: {errorMessage}");
			}
			else if (task.IsFaulted)
			{
				errorMessage = "Tâche échouée";
				Logger.Log($"{identifier} error: {errorMessage} | {task.Exception}");
			}
			else
			{
				// Reached only on success, so Result does not block or throw here.
				result = task.Result;
			}

			// Revenir sur le thread principal pour exécuter endAction
			ThreadTool.RunOnMainThreadAsynchronously(() => endAction?.Invoke(errorMessage, result));
		}
	}
}
