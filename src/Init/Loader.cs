/*
 * Startup component for the Unity app. Awake sets a fixed orientation, portrait on tiny screens
 * and landscape otherwise, then switches to auto-rotation after 0.25 s, limited to the allowed
 * orientations. Start then runs initialization in sequence: frame rate, timers, connector, launch
 * logging and device id, app directories, notifications and the main menu scene load. Firebase
 * comes last, only on platforms that support it. Performance marks are recorded between steps.
 * Firebase becomes ready asynchronously, after the menu load has already been requested.
 */
using System;
using ClientServer;
using Firebase;
using Firebase.Crashlytics;
using Firebase.Extensions;
using Platforms;
using Tools;
using UnityEngine;
using Utils;
using static Utils.Logger;

namespace Init
{
    public class Loader : MonoBehaviour
    {

        /// <summary>
        /// Static, so other code can read it after startup. Set during Start when the app
        /// directories could not be created.
        /// </summary>
        public static bool AppDirectoriesInitializationFailed { get; private set; }

        private void Awake()
        {
            StartupPerformanceTracker.Begin();
            var isTinyScreen = DeviceTool.IsTinyScreen;
            // These flags limit which orientations AutoRotation may choose: portrait only on tiny
            // screens, landscape only otherwise.
            Screen.autorotateToPortrait = isTinyScreen;
            Screen.autorotateToPortraitUpsideDown = isTinyScreen;
            Screen.autorotateToLandscapeLeft = !isTinyScreen;
            Screen.autorotateToLandscapeRight = !isTinyScreen;

            Screen.orientation = isTinyScreen ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;

            // The fixed orientation set above holds for 0.25 s before auto-rotation takes over.
            InvokeTool.Invoke(this, EnableAllowedAutoRotation, 0.25f);
        }

        private static void EnableAllowedAutoRotation()
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        private void Start()
        {
            Application.targetFrameRate = 60;
            StopwatchUtils.Init();
            ConnectorManager.Init();
            HandleAppLaunched();
            // Passing true clears the temporary storage folder before the directories are checked.
            InitAppDirectories(true);
            StartupPerformanceTracker.Mark("local_initialization_completed");
            NotificationsManager.Init();
            FirebaseMessagingManager.TryHandleOpenedNotification();
            StartupPerformanceTracker.Mark("notification_launch_data_checked");
            StartupPerformanceTracker.Mark("main_menu_load_requested");
            // The menu load is requested before Firebase starts, so the menu cannot assume
            // Firebase is ready.
            LoadMenu();
            TryInitIap();

            if (PlatformDependant.IsFirebaseAvailable)
            {
                TryInitFirebase();
            }
        }

        private static void HandleAppLaunched()
        {
            Log("=============== LAUNCHED (version " + PlatformDependant.Get().AppFullVersion + " ) ===============");
            var runtimeRole = "client";
            var deploymentId = PlatformDependant.Get().DeploymentId;
            Log("RUNTIME IDENTITY | role=" + runtimeRole + " | protocol=2.8 | deployment=" + (string.IsNullOrWhiteSpace(deploymentId) ? "unpackaged" : deploymentId));
            var timestamp = PlayerPrefsTool.GetLong("first_date_launch", 0L);
            // 0 means no stored value, so the first launch time is written only once.
            if (timestamp == 0L)
            {
                timestamp = TimeUtils.NowMs();
                PlayerPrefsTool.SetLong("first_date_launch", timestamp);
            }

            var id = PlatformDependant.Get().UniqueId;
            // The device id is written again on every launch.
            PlayerPrefsTool.SetString("device_id_key", id);
            string deviceIdDetails;
            // On Windows the log shows the hashed parts that make up the id, instead of the id
            // itself.
            if (PlatformTool.IsWindows)
            {
                deviceIdDetails =
                    $"cpu_hash = {PlatformDependant.Get().CpuHash} / volume_hash = {PlatformDependant.Get().VolumeHash} / MachineGuid = {PlatformDependant.Get().MachineGuid}";
            }
            else
            {
                deviceIdDetails = $"id = {id}";
            }

            Log($"Device ID [{deviceIdDetails}]");
        }

        private static void LoadMenu()
        {
            Tools.ScenesTool.LoadScene("MainMenuScene", false);
        }

        private void TryInitIap()
        {
        }

        private void TryInitFirebase()
        {
            try
            {
                // The callback runs on Unity's main thread. The outer catch covers exceptions
                // thrown while starting the check. The inner catch covers those raised inside the
                // callback, such as from task.Result when the task faulted.
                FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task =>
                {
                    try
                    {
                        var dependencyStatus = task.Result;
                        if (dependencyStatus == DependencyStatus.Available)
                        {
                            // The order matters: Firebase is set up, crash reporting is turned on
                            // and messaging starts on mobile. Only then is the analytics user
                            // updated and readiness signaled.
                            FirebaseManager.Init(FirebaseApp.DefaultInstance);
                            Crashlytics.IsCrashlyticsCollectionEnabled = true;
                            Crashlytics.ReportUncaughtExceptionsAsFatal = true;
                            if (PlatformTool.IsMobile)
                            {
                                FirebaseMessagingManager.Init();
                            }

                            FirebaseManager.UpdateAnalyticsUser();
                            FirebaseManager.MarkReady();
                        }
                        else
                        {
                            CrashlyticsManager.LogError(
                                string.Format("Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                            // Firebase Unity SDK is not safe to use here.
                        }
                    }
                    catch (Exception exception)
                    {
                        Utils.Logger.LogException(exception);
                    }
                });
            }
            catch (Exception exception)
            {
                Utils.Logger.LogException(exception);
            }
        }

        private static void InitAppDirectories(bool removeTmpFolder)
        {
            if (removeTmpFolder)
            {
                FileTool.TryDeleteFolder(FileTool.Get().BaseTmpFileStorageFolder, true);
            }
            var areAppDirectoriesCreated = FileTool.Get().CheckAppDirectories();
            // True only for NOT_CREATED. Directories that were just created or already existed
            // leave it false.
            AppDirectoriesInitializationFailed =
                areAppDirectoriesCreated == FileTool.DirectoryState.NOT_CREATED;
            switch (areAppDirectoriesCreated)
            {
                case FileTool.DirectoryState.CREATED:
                case FileTool.DirectoryState.EXISTS_YET:
                    // The licences database file is set up only when the directories exist.
                    FileTool.Get().InitLicenciesDatabaseFile();
                    break;
                case FileTool.DirectoryState.NOT_CREATED:
                    Utils.Logger.Log("external_storage_folders_not_created");
                    break;
                default:
                    // Any other directory state trips an assertion.
                    AssertTool.NotImplemented();
                    break;
            }
        }
    }
}
