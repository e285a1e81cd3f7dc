/*
 * Writes errors and exceptions to the Unity console and forwards exceptions and the user id to
 * Crashlytics. Before FirebaseManager is ready, it buffers up to ten exceptions and the latest
 * user id under one lock. FirebaseManager.MarkReady calls FlushPending, which sets the user id
 * first and then replays the exceptions in the order they were logged.
 */
using System;
using System.Collections.Generic;
using Firebase.Crashlytics;
using UnityEngine;

namespace Firebase
{
    public static class CrashlyticsManager
    {
        /// <summary>
        /// Only the ten most recent exceptions survive until readiness; older ones are dropped when
        /// a new one arrives.
        /// </summary>
        private const int MaxPendingExceptions = 10;

        private static readonly object PendingLock = new object();
        private static readonly Queue<PendingException> PendingExceptions = new Queue<PendingException>();

        private static bool HasPendingUserId;
        private static string PendingUserId;

        private sealed class PendingException
        {
            public string Log { get; }
            public Exception Exception { get; }

            public PendingException(string log, Exception exception)
            {
                Log = log;
                Exception = exception;
            }
        }

        /// <summary>
        /// Writes only to the Unity console; nothing is sent to Crashlytics or buffered.
        /// </summary>
        public static void LogError(string log)
        {
            Debug.LogError(log);
        }
        
        /// <summary>
        /// The exception always goes to the Unity console at once, whether or not Firebase is
        /// ready; only the Crashlytics part is deferred.
        /// </summary>
        public static void LogException(string log, Exception e)
        {
            Debug.LogException(e);
            
            if (!FirebaseManager.IsReady)
            {
                lock (PendingLock)
                {
                    if (PendingExceptions.Count >= MaxPendingExceptions)
                    {
                        PendingExceptions.Dequeue();
                    }

                    PendingExceptions.Enqueue(new PendingException(log, e));
                }
                return;
            }

            LogExceptionNow(log, e);
        }

        /// <summary>
        /// The log text is written just before the exception so that it appears next to the
        /// exception in Crashlytics. Failures go to the Unity console, not back through
        /// LogException.
        /// </summary>
        private static void LogExceptionNow(string log, Exception e)
        {
            try
            {
                Crashlytics.Crashlytics.Log(log);
                Crashlytics.Crashlytics.LogException(e);
                // Add extra empty line to enhance logs readability in Firebase console
                Crashlytics.Crashlytics.Log("");
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public static void SetUserId(string userId)
        {
            if (!FirebaseManager.IsReady)
            {
                lock (PendingLock)
                {
                    PendingUserId = userId;
                    HasPendingUserId = true;
                }
                return;
            }

            SetUserIdNow(userId);
        }

        private static void SetUserIdNow(string userId)
        {
            try
            {
                // A null user id is sent as an empty string.
                Crashlytics.Crashlytics.SetUserId(userId ?? "");
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Follows the same snapshot-and-clear pattern as AnalyticsManager.FlushPending; the
        /// Crashlytics calls run outside the lock.
        /// </summary>
        internal static void FlushPending()
        {
            string userId = null;
            bool hasPendingUserId;
            PendingException[] pendingExceptions;

            lock (PendingLock)
            {
                hasPendingUserId = HasPendingUserId;
                if (hasPendingUserId)
                {
                    userId = PendingUserId;
                    HasPendingUserId = false;
                    PendingUserId = null;
                }

                pendingExceptions = PendingExceptions.ToArray();
                PendingExceptions.Clear();
            }

            if (hasPendingUserId)
            {
                SetUserIdNow(userId);
            }

            foreach (PendingException pendingException in pendingExceptions)
            {
                LogExceptionNow(pendingException.Log, pendingException.Exception);
            }
        }
    }
}
