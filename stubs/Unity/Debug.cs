// Stand-in for UnityEngine.Debug: every log line goes to stdout.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        /// <summary>
        /// Ignores context, which Unity uses to link the log entry to an object.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);

        private static void Write(string level, object message)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine(level + message);
                Console.Out.Flush();
            }
        }
    }
}
