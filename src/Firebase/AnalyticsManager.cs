/*
 * Sends the user identity and events to Firebase Analytics, and holds them back until
 * FirebaseManager reports ready. The public Log*Event methods wrap their values in CustomParameter
 * objects and pass them to LogEvent. LogEvent drops the event on platforms without Firebase,
 * queues it while Firebase is not ready, and otherwise sends it through LogEventNow. The queue
 * keeps at most 50 events, and only the latest pending user is kept; one lock guards both.
 * FirebaseManager.MarkReady sets IsReady and then calls FlushPending, which replays the pending
 * user and then the queued events. UpdateUserNow also passes the user id on to CrashlyticsManager.
 */
using System.Collections.Generic;
using System.Linq;
using Firebase.Analytics;
using Platforms;
using Utils;

namespace Firebase
{
    public static class AnalyticsManager
    {
        /// <summary>
        /// When the queue is full, the oldest event is dropped. For example, the 51st event queued
        /// before readiness pushes out the first one.
        /// </summary>
        private const int MaxPendingEvents = 50;

        private static readonly object PendingLock = new object();
        private static readonly Queue<PendingEvent> PendingEvents = new Queue<PendingEvent>();

        /// <summary>
        /// Only the most recent UpdateUser call made before readiness is kept; each later call
        /// overwrites the id and the state. HasPendingUser tells FlushPending whether any call
        /// happened at all.
        /// </summary>
        private static bool HasPendingUser;
        private static string PendingUserId;
        private static FirebaseUserState PendingUserState;

        /// <summary>
        /// Pairs an event parameter name with a typed value. Each read of FirebaseParameter builds
        /// a new Firebase Parameter, so a parameter is only turned into its Firebase form when the
        /// event is actually sent.
        /// </summary>
        private abstract class CustomParameter
        {
            protected string Name { get; }

            protected CustomParameter(string name)
            {
                Name = name;
            }

            public abstract Parameter FirebaseParameter { get; }

            public override string ToString()
            {
                return Name;
            }
        }

        private class CustomStringParameter: CustomParameter
        {
            string Value { get; }

            public override Parameter FirebaseParameter => new Parameter(Name, Value);

            public CustomStringParameter(string name, string value) : base(name)
            {
                Value = value;
            }

            public override string ToString()
            {
                return base.ToString() + "|" + Value;
            }
        }

        private class CustomFloatParameter: CustomParameter
        {
            float Value { get; }

            /// <summary>
            /// The float is widened to double so that the numeric Parameter constructor is used.
            /// </summary>
            public override Parameter FirebaseParameter => new Parameter(Name, (double)Value);

            public CustomFloatParameter(string name, float value) : base(name)
            {
                Value = value;
            }

            public override string ToString()
            {
                return base.ToString() + "|" + Value;
            }
        }

        private sealed class PendingEvent
        {
            public string Name { get; }
            public CustomParameter[] Parameters { get; }

            public PendingEvent(string name, CustomParameter[] parameters)
            {
                Name = name;
                // The array is shallow-cloned, so a caller that later changes its own array does
                // not change the queued event. The parameter objects themselves are shared.
                Parameters = parameters == null ? null : (CustomParameter[])parameters.Clone();
            }
        }

        /// <summary>
        /// Unlike LogEvent, this method does not check PlatformDependant.IsFirebaseAvailable before
        /// storing or sending the user.
        /// </summary>
        public static void UpdateUser(string userId, FirebaseUserState userState)
        {
            if (!FirebaseManager.IsReady)
            {
                lock (PendingLock)
                {
                    PendingUserId = userId;
                    PendingUserState = userState;
                    HasPendingUser = true;
                }
                return;
            }

            UpdateUserNow(userId, userState);
        }

        /// <summary>
        /// The steps run in a fixed order: analytics user id, the user_state property, the
        /// Crashlytics user id, then collection enabled. An exception stops the remaining steps and
        /// is only logged.
        /// </summary>
        private static void UpdateUserNow(string userId, FirebaseUserState userState)
        {
            try
            {
                FirebaseAnalytics.SetUserId(userId);
                UpdateUserState(userState);
                
                CrashlyticsManager.SetUserId(userId);
                
                UpdateAnalyticsCollectionEnabled();
            }
            catch(System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Takes a snapshot of the pending user and events under the lock and clears them, then
        /// makes the Firebase calls outside the lock. The user is applied first, so the replayed
        /// events are sent after the user id has been set.
        /// </summary>
        internal static void FlushPending()
        {
            string userId = null;
            FirebaseUserState userState = FirebaseUserState.Anonymous;
            bool hasPendingUser;
            PendingEvent[] pendingEvents;

            lock (PendingLock)
            {
                hasPendingUser = HasPendingUser;
                if (hasPendingUser)
                {
                    userId = PendingUserId;
                    userState = PendingUserState;
                    HasPendingUser = false;
                    PendingUserId = null;
                }

                pendingEvents = PendingEvents.ToArray();
                PendingEvents.Clear();
            }

            if (hasPendingUser)
            {
                UpdateUserNow(userId, userState);
            }

            foreach (PendingEvent pendingEvent in pendingEvents)
            {
                LogEventNow(pendingEvent.Name, pendingEvent.Parameters);
            }
        }

        private static void UpdateUserState(FirebaseUserState userState)
        {
            var userStateKey = FirebaseUserStateHelper.GetKey(userState);
            // The user property value is the key that FirebaseUserStateHelper returns for the
            // given state.
            FirebaseAnalytics.SetUserProperty(
            name: "user_state",
            value: userStateKey);
        }
        
        /// <summary>
        /// Collection is switched on with true on every user update; nothing here ever switches it
        /// off.
        /// </summary>
        static void UpdateAnalyticsCollectionEnabled()
        {
            FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        }
        
        public static void LogScreenViewEvent(string screenName)
        {
            var parameters = new CustomParameter[]
            {
                new CustomStringParameter(FirebaseAnalytics.ParameterScreenName, screenName),
            };
            LogEvent(FirebaseAnalytics.EventScreenView, parameters);
        }

        public static void LogLoginEvent(string method)
        {
            var parameters = new CustomParameter[]
            {
                new CustomStringParameter("method", method),
            };
            LogEvent("custom_login", parameters); // use custom pattern instead of FirebaseAnalytics.EventLogin
        }
        
        public static void LogSignUpEvent(string method, string from)
        {
            var parameters = new CustomParameter[]
            {
                new CustomStringParameter("method", method),
                new CustomStringParameter("from", from),
            };
            LogEvent("custom_sign_up", parameters);
        }

        static Parameter[] ConvertToFirebaseParameters(IEnumerable<CustomParameter> customParameters)
        {
            return customParameters.Select(customParameter => customParameter.FirebaseParameter).ToArray();
        }

        /// <summary>
        /// Queues with null parameters, so a replayed event is sent through the name-only Firebase
        /// call.
        /// </summary>
        static void LogEvent(string name)
        {
            if (!PlatformDependant.IsFirebaseAvailable)
            {
                return;
            }

            if (!FirebaseManager.IsReady)
            {
                QueueEvent(name, null);
                return;
            }
            
            LogEventNow(name, null);
        }

        /// <summary>
        /// On platforms where Firebase is unavailable the event is discarded, not queued.
        /// </summary>
        static void LogEvent(string name, CustomParameter[] parameters)
        {
            if (!PlatformDependant.IsFirebaseAvailable)
            {
                return;
            }

            if (!FirebaseManager.IsReady)
            {
                QueueEvent(name, parameters);
                return;
            }
            
            LogEventNow(name, parameters);
        }

        private static void QueueEvent(string name, CustomParameter[] parameters)
        {
            lock (PendingLock)
            {
                if (PendingEvents.Count >= MaxPendingEvents)
                {
                    PendingEvents.Dequeue();
                }

                PendingEvents.Enqueue(new PendingEvent(name, parameters));
            }
        }

        /// <summary>
        /// Null parameters select the name-only Firebase overload. Any exception from Firebase is
        /// logged and swallowed, so one failed event does not stop a flush loop.
        /// </summary>
        private static void LogEventNow(string name, CustomParameter[] parameters)
        {
            try
            {
                if (parameters == null)
                {
                    FirebaseAnalytics.LogEvent(name);
                }
                else
                {
                    FirebaseAnalytics.LogEvent(name, ConvertToFirebaseParameters(parameters));
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
