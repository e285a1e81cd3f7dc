using System;
using System.Threading;
using Tools;
using ServerBackup;
using Utils;

namespace ClientServer
{
    public static class DgChronicTasksManager
    {
        /// <summary>
        /// Resolved on each access, so the tasks always act on the connector's current online
        /// server.
        /// </summary>
        private static ClassicServer ClassicServer => ConnectorManager.Connector.OnlineServer;

        /// <summary>
        /// Each cleaning type is scheduled independently with its own timing, all cancelled by the
        /// same token.
        /// </summary>
        public static void Start(CancellationTokenSource token)
        {
            ScheduleMatchCleanUp(DgCleaningType.INACTIVE_MATCH, token);
            ScheduleMatchCleanUp(DgCleaningType.NO_OPPONENT_ANSWER, token);
            ScheduleMatchCleanUp(DgCleaningType.MM_WITHOUT_OPPONENT, token);
            ScheduleMatchCleanUp(DgCleaningType.REMIND_TO_PLAY, token);
            ScheduleMatchCleanUp(DgCleaningType.CAN_FORCE_ABANDON, token);
        }

        /// <summary>
        /// Schedules the next execution of the specified match clean-up task after a runtime-calculated delay.
        /// </summary>
        private static void ScheduleMatchCleanUp(DgCleaningType dgCleaningType, CancellationTokenSource token)
        {
            // The delay is the time until the next trigger; after running, the task reschedules
            // itself, forming a repeating chain until the token is cancelled.
            ThreadTool.Delay(
                // Run the action after the delay
                (int)(GetScheduledTime(dgCleaningType) - DateTime.Now).TotalMilliseconds,
                () =>
                {
                    // When no online server is connected the cleaning is skipped but the chain
                    // keeps going.
                    if (ConnectorManager.Connector.IsOnlineServerConnected)
                    {
                        TryClean(dgCleaningType);
                    }
                    ScheduleMatchCleanUp(dgCleaningType, token);
                },
                // Discard when the app crashes (or at least ends) before
                token);
        }
        
        /// <summary>
        /// Next time at which the specified cleaning type should run: today's trigger hour
        /// moved forward by whole hour steps until it is no longer in the past.
        /// </summary>
        private static DateTime GetScheduledTime(DgCleaningType dgCleaningType)
        {
            DateTime currentTime = DateTime.Now;
            DateTime scheduledTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day,
                DgCleaningTypeHelper.GetTriggerHour(dgCleaningType), 0, 0, 0);
            // Example: trigger hour 3, step 6, now 14:20 gives 3:00, 9:00, 15:00, so it returns
            // 15:00 today. A step of zero or less would never advance.
            for (; scheduledTime < currentTime; scheduledTime = scheduledTime.AddHours(DgCleaningTypeHelper.GetTriggerHoursStep(dgCleaningType))) { }
            return scheduledTime;
        }

        /// <summary>
        /// Runs the cleaning for the specified cleaning type.
        /// </summary>
        private static void TryClean(DgCleaningType dgCleaningType)
        {
            // Maintenance skips the cleaning for this occurrence only; the next one is still
            // scheduled.
            if (ClassicServer.IsRennetoServerInMaintenance)
            {
                Logger.Log("Cleaning delayed games ignored because RenneTo server is in maintenance (action : " + DgCleaningTypeHelper.GetKey(dgCleaningType) + ")...");
                return;
            }
            Logger.Log("Cleaning delayed games (action : " + DgCleaningTypeHelper.GetKey(dgCleaningType) + ")...");
            ServerBackupCleanMatchsTask.Execute(ClassicServer, dgCleaningType);
        }
    }
}
