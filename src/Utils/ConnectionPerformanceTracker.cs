/*
 * Holds connection-timing state (a stopwatch, an attempt id and a tracking flag) shared through
 * static fields with one lock object, and formats each timing step as a single pipe-separated log
 * line.
 */
using System.Diagnostics;

namespace Utils
{
	public static class ConnectionPerformanceTracker
	{
		private static Stopwatch ConnectionStopwatch;
		private static string AttemptId;
		private static bool IsTracking;
		private static readonly object TrackingLock = new object();

		public static void Begin(string source)
		{
		}

		public static void EnsureStarted(string source)
		{
		}

		public static void Mark(string step)
		{
		}

		public static void Complete(string outcome)
		{
		}

		private static string BuildEntry(string step, long elapsedMs)
		{
			// Example: AttemptId "a1", step "open" and 42 ms give
			// connection_performance|attempt=a1|step=open|elapsed_ms=42.
			return $"connection_performance|attempt={AttemptId}|step={step}|elapsed_ms={elapsedMs}";
		}
	}
}
