// Stand-in for the Firebase Unity SDK (Firebase, .Analytics, .Crashlytics, .Messaging, .Extensions): nothing is sent anywhere, and the dependency check answers "unavailable".
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class FirebaseException : Exception
    {
        public int ErrorCode { get; }

        public FirebaseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    public sealed class FirebaseApp
    {
        private static readonly Lazy<FirebaseApp> Default = new Lazy<FirebaseApp>(() => new FirebaseApp());

        public static FirebaseApp DefaultInstance => Default.Value;

        /// <summary>Google Play services and the Firebase back end are absent here, so the answer is UnavailableOther.</summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.UnavailableOther);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue) { }

        public Parameter(string parameterName, double parameterValue) { }
    }

    public static class FirebaseAnalytics
    {
        public const string EventScreenView = "screen_view";
        public const string ParameterScreenName = "screen_name";

        public static void LogEvent(string name) { }

        public static void LogEvent(string name, params Parameter[] parameters) { }

        public static void SetUserId(string userId) { }

        public static void SetUserProperty(string name, string value) { }

        public static void SetAnalyticsCollectionEnabled(bool enabled) { }
    }
}

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static bool IsCrashlyticsCollectionEnabled { get; set; }
        public static bool ReportUncaughtExceptionsAsFatal { get; set; }

        public static void Log(string message) { }

        public static void LogException(Exception exception) { }

        public static void SetUserId(string identifier) { }
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>No messaging service here: the task fails with a FirebaseException, as the SDK's does when no token can be had.</summary>
        public static Task<string> GetTokenAsync()
            => Task.FromException<string>(new FirebaseException(0, "Firebase Messaging is not available on this machine."));
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the main thread when called from it (its SynchronizationContext), else on the current scheduler.</summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
            => task.ContinueWith(continuation, CancellationToken.None, TaskContinuationOptions.None, MainThreadScheduler());

        private static TaskScheduler MainThreadScheduler()
            => SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;
    }
}
