/*
 * Supplies the Windows answers for the platform layer: device identity values from a native
 * library and the registry, folder paths, window actions, a file-lock diagnostic, server restart
 * and push sending. The file diagnostic collects file metadata and then opens a Restart Manager
 * session (start, register, list, end) to find the processes that hold the path. Server restart
 * works out the expected server executable from the player's own folder. It tries the recorded PID
 * file before scanning processes by name, and kills a process only when its executable path
 * matches. Push sending builds one payload per notification type, sends it to each distinct token,
 * and then asks the server to drop the tokens the sender flagged.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TalreLia.connection.clientserver;
using Game;
using Newtonsoft.Json;
using UnityEngine;
using Utils;
using Logger = Utils.Logger;

namespace Platforms.Windows
{
    public class WindowsDependant : PlatformDependant
    {
        /// <summary>
        /// BuildNumber reports this fixed value whatever files are installed.
        /// </summary>
        private const int HardcodedBuildNumber = 11;
        /// <summary>
        /// Read from the player's own folder; the wanted line has the form deployment_id=value.
        /// </summary>
        private const string DeploymentInfoFileName = "server-package-info.txt";
        private const string ServerDirectoryName = "Server";
        private const string RuntimeDirectoryName = "Runtime";
        /// <summary>
        /// Looked for in the Runtime folder under the package root, a sibling of the Server folder.
        /// </summary>
        private const string ServerPidFileName = "server.pid";
        private const string PlayerExecutableName = "ClassiJeu.exe";
        private const int RestartManagerSuccess = 0;
        /// <summary>
        /// The code RmGetList returns when the buffer it was given is too small; it triggers the
        /// second, sized call.
        /// </summary>
        private const int RestartManagerMoreData = 234;
        /// <summary>
        /// The session key buffer is allocated with one extra character for the terminator.
        /// </summary>
        private const int RestartManagerSessionKeyLength = 32;
        /// <summary>
        /// These lengths, plus one for the terminator, fix the inline string buffers in
        /// RestartManagerProcessInfo, so they must match the native layout.
        /// </summary>
        private const int RestartManagerApplicationNameLength = 255;
        private const int RestartManagerServiceNameLength = 63;
        /// <summary>
        /// The diagnostic lists at most this many processes; a larger count adds truncated=true.
        /// </summary>
        private const int MaxReportedRestartManagerProcesses = 10;

        /// <summary>
        /// The calling convention must match the native library's exports, or the stack is
        /// corrupted on return.
        /// </summary>
        [DllImport("DeviceID.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int getCpuHash();

        [DllImport("DeviceID.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern UInt32 getVolumeHash32();

        /// <summary>
        /// Used only by GetRestartManagerFileUsers, in the order start, register, list, end.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint sessionHandle,
            int sessionFlags, System.Text.StringBuilder sessionKey);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint sessionHandle,
            uint filesCount,
            [In] string[] fileNames,
            uint applicationsCount,
            [In] RestartManagerUniqueProcess[] applications,
            uint servicesCount,
            [In] string[] serviceNames);

        /// <summary>
        /// The buffer is nullable so that a first call with a count of zero asks only for the
        /// number of entries needed.
        /// </summary>
        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint sessionHandle,
            out uint neededProcessInfoCount,
            ref uint processInfoCount,
            [In, Out] RestartManagerProcessInfo[]? affectedApplications,
            ref uint rebootReasons);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint sessionHandle);

        public override int BuildNumber => HardcodedBuildNumber;

        public override string BaseAppParentFolder =>
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// The decimal text of CpuHash followed by that of VolumeHash, e.g. -12 and 345 give
        /// "-12345"; each read calls the native library again.
        /// </summary>
        public override string UniqueId => OldUniqueId;

        private string OldUniqueId => CpuHash.ToString() + VolumeHash.ToString();

        /// <summary>
        /// Null when the registry read in GetMachineGuid fails.
        /// </summary>
        public override string MachineGuid => WindowsRegistry.GetMachineGuid();

        public override string DeviceType => "desktop";

        public override int CpuHash => getCpuHash();

        public override int VolumeHash
        {
            get
            {
                var volumeHash32 = getVolumeHash32();
                // The low 16 bits are read as a signed value, so they range from -32768 to 32767.
                int xorInfPart = (Int16)(volumeHash32 & 0xFFFF);
                // The shift on the unsigned value leaves the high 16 bits in the range 0..65535.
                int xorSupPart = (Int32)(volumeHash32 >> 0x10);
                // Example: 0x0001FFFF gives -1 + 1 = 0, and 0x00018000 gives -32768 + 1 = -32767.
                return xorInfPart + xorSupPart;
            }
        }

        public override string DeviceModel => "PC Windows";

        public override string OsType => "windows";

        public override string OsTypeStr => "Windows";

        public override string? DeploymentId
        {
            get
            {
                try
                {
                    // GetCurrentPlayerDirectory throws when the folder cannot be resolved; the
                    // catch below turns that into null.
                    var deploymentInfoPath = Path.Combine(GetCurrentPlayerDirectory(), DeploymentInfoFileName);
                    if (!File.Exists(deploymentInfoPath))
                        return null;

                    foreach (var line in File.ReadLines(deploymentInfoPath))
                    {
                        // The first matching line wins; the match is ordinal and case-sensitive,
                        // and "deployment_id= abc " yields "abc".
                        if (line.StartsWith("deployment_id=", StringComparison.Ordinal))
                            return line.Substring("deployment_id=".Length).Trim();
                    }
                }
                catch (Exception ex)
                {
                    // A failure to resolve the folder or read the file is logged as a warning and
                    // yields null.
                    Logger.LogWarning($"Could not read server package identity: {ex.Message}");
                }

                return null;
            }
        }

        public override string GetFileAccessDiagnostic(string filePath)
        {
            // A blank path returns at once, with no Restart Manager query.
            if (string.IsNullOrWhiteSpace(filePath))
                return "file_path=missing";

            var diagnostic = new System.Text.StringBuilder()
                .Append("file_path=")
                .Append(filePath);

            try
            {
                var fileInfo = new FileInfo(filePath);
                // A missing file still goes on to the Restart Manager section below.
                if (!fileInfo.Exists)
                {
                    diagnostic.Append(" | exists=false");
                }
                else
                {
                    // The "O" format writes the timestamp as a round-trip ISO 8601 string.
                    diagnostic
                        .Append(" | exists=true")
                        .Append(" | length_bytes=")
                        .Append(fileInfo.Length)
                        .Append(" | last_write_utc=")
                        .Append(fileInfo.LastWriteTimeUtc.ToString("O"))
                        .Append(" | attributes=")
                        .Append(fileInfo.Attributes);
                }
            }
            catch (Exception ex)
            {
                // Metadata errors are written into the result instead of thrown, so the process
                // listing is still appended.
                diagnostic
                    .Append(" | metadata_error=")
                    .Append(ex.GetType().Name)
                    .Append(": ")
                    .Append(ex.Message);
            }

            // Appended whatever the metadata step produced.
            diagnostic
                .Append(" | restart_manager=")
                .Append(GetRestartManagerFileUsers(filePath));

            return diagnostic.ToString();
        }

        private static string GetRestartManagerFileUsers(string filePath)
        {
            // Zero means no session was opened; the finally block relies on this to skip
            // RmEndSession.
            uint sessionHandle = 0;
            try
            {
                // Restart Manager exposes the current processes that hold a path open.
                // This is best-effort diagnostics and does not interrupt normal handling.
                var sessionKey = new System.Text.StringBuilder(RestartManagerSessionKeyLength + 1);
                // Each nonzero result from a Restart Manager call becomes a short error token in
                // place of the process list.
                int operationResult = RmStartSession(out sessionHandle, 0, sessionKey);
                if (operationResult != RestartManagerSuccess)
                    return $"start_session_error={operationResult}";

                // Registers exactly one file, with no applications or services.
                operationResult = RmRegisterResources(sessionHandle,
                    1,
                    new[] { filePath },
                    0,
                    Array.Empty<RestartManagerUniqueProcess>(),
                    0,
                    Array.Empty<string>());
                if (operationResult != RestartManagerSuccess)
                    return $"register_resource_error={operationResult}";

                uint requiredProcessCount = 0;
                uint processInfoCount = 0;
                uint rebootReasons = 0;
                // Called with an empty buffer to learn the count. Success means no process holds
                // the file; MoreData means requiredProcessCount holds the needed size.
                operationResult = RmGetList(sessionHandle,
                    out requiredProcessCount,
                    ref processInfoCount,
                    null,
                    ref rebootReasons);

                if (operationResult == RestartManagerSuccess)
                    return "no_registered_user";

                if (operationResult != RestartManagerMoreData)
                    return $"list_error={operationResult}";

                // The buffer is sized to the reported count. If more processes open the file
                // before the second call, it can fail again and the new count is reported.
                processInfoCount = requiredProcessCount;
                var affectedApplications = new RestartManagerProcessInfo[processInfoCount];
                operationResult = RmGetList(sessionHandle,
                    out requiredProcessCount,
                    ref processInfoCount,
                    affectedApplications,
                    ref rebootReasons);

                if (operationResult != RestartManagerSuccess)
                    return $"list_error={operationResult} | required_processes={requiredProcessCount}";

                // Example: 14 holders list the first 10 and add truncated=true.
                var processCount = Math.Min((int)processInfoCount, MaxReportedRestartManagerProcesses);
                var processes = affectedApplications.Take(processCount)
                    .Select(process =>
                    {
                        // Native names come back padded; a blank application name shows as
                        // unknown, and the service part is added only when present.
                        var applicationName = string.IsNullOrWhiteSpace(process.ApplicationName)
                            ? "unknown"
                            : process.ApplicationName.Trim();
                        var serviceName = string.IsNullOrWhiteSpace(process.ServiceShortName)
                            ? null
                            : process.ServiceShortName.Trim();
                        // Each entry looks like pid=4120,app=Editor,type=MainWindow, joined with
                        // "; ".
                        return $"pid={process.Process.ProcessId}," +
                               $"app={applicationName}" +
                               (serviceName == null ? "" : $",service={serviceName}") +
                               $",type={process.ApplicationType}";
                    });
                // registered_users gives the full count from Restart Manager, not the number
                // listed.
                return $"registered_users={processInfoCount} [{string.Join("; ", processes)}]" +
                       (processInfoCount > MaxReportedRestartManagerProcesses ? " | truncated=true" : "");
            }
            catch (Exception ex)
            {
                return $"query_error={ex.GetType().Name}: {ex.Message}";
            }
            finally
            {
                // Ends the session on every path once a handle exists, including early returns and
                // exceptions.
                if (sessionHandle != 0)
                    RmEndSession(sessionHandle);
            }
        }

        public override string DownloadFileStorageFolderPath
        {
            get
            {
                // The known-folder lookup comes first; it throws on failure, which is logged, and
                // the fallback below is then used.
                string? res = null;

                try
                {
                    res = WindowsRegistry.GetDownloadFolderPath();
                }
                catch (Exception e)
                {
                    Logger.Log(e.ToString());
                }

                if (!string.IsNullOrEmpty(res))
                    return res;

                var dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                // ReSharper disable once PossibleNullReferenceException
                return Path.Combine(Directory.GetParent(dataFolder).FullName, "Downloads");
            }
        }

        /// <summary>
        /// These values mirror the native application type codes in each process entry; their names
        /// appear in the diagnostic text through type=.
        /// </summary>
        private enum RestartManagerApplicationType
        {
            Unknown = 0,
            MainWindow = 1,
            OtherWindow = 2,
            Service = 3,
            Explorer = 4,
            Console = 5,
            Critical = 1000
        }

        /// <summary>
        /// Sequential layout must match the native structure field for field; the PID plus the
        /// start time identify one process instance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RestartManagerUniqueProcess
        {
            public int ProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// With the Unicode charset, each ByValTStr field is a fixed inline UTF-16 buffer, so field
        /// order and sizes decide the offsets of every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RestartManagerProcessInfo
        {
            public RestartManagerUniqueProcess Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RestartManagerApplicationNameLength + 1)]
            public string ApplicationName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RestartManagerServiceNameLength + 1)]
            public string ServiceShortName;
            public RestartManagerApplicationType ApplicationType;
            public uint ApplicationStatus;
            [MarshalAs(UnmanagedType.Bool)] public bool IsTerminalServicesSession;
            public uint TerminalServicesSessionId;
            [MarshalAs(UnmanagedType.Bool)] public bool IsRestartable;
        }

        public override bool CanLogLock => false;

        public override bool IsSomeInstanceOpenYet => IsSomeDesktopInstanceOpenYet;

        /// <summary>
        /// The base handling runs first, then the native window title is set.
        /// </summary>
        public override void UpdateWindowTitle(string title)
        {
            base.UpdateWindowTitle(title);
            Tools.WindowTitleTool.SetTitle(title);
        }

        public override void BringWindowToFront()
        {
            base.BringWindowToFront();
            Tools.WindowFocusTool.BringToFront();
        }

        public override void MakeWindowBlink()
        {
            // Does nothing unless running as the Windows player or in the Windows editor.
            if (!IsWindowsRuntime)
                return;

            WindowsWindowBlink.Stop();
            WindowsWindowBlink.Flash(3, false);
        }

        private static bool IsWindowsRuntime =>
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor;

        /// <summary>
        /// Never throws: any failure is logged and the caller gets no result.
        /// </summary>
        public override void TryKillServerProcess()
        {
            try
            {
                // Kill only the server instance launched from this player package.
                string expectedServerExecutablePath = GetExpectedServerExecutablePath();
                // Without the packaged executable nothing is killed, even if a same-named server
                // runs elsewhere.
                if (!File.Exists(expectedServerExecutablePath))
                {
                    Logger.LogWarning("Automatic restart was not triggered: expected server executable is missing at " +
                        expectedServerExecutablePath);
                    return;
                }

                Logger.Log("Trying to kill packaged server at " + expectedServerExecutablePath);

                // The recorded PID is tried first; the name scan runs only when that does not lead
                // to a kill.
                if (TryKillServerProcessFromPidFile(expectedServerExecutablePath))
                    return;

                if (TryKillServerProcessFromExecutablePath(expectedServerExecutablePath))
                    return;

                Logger.LogWarning(
                    "No process matched the packaged server executable; automatic restart was not triggered.");
            }
            catch (Exception ex)
            {
                // Catches errors such as an unreadable PID file or a failing Kill.
                Logger.Log("TryKillServerProcess error: " + ex);
            }
        }

        /// <summary>
        /// Returns true only when the recorded PID belongs to a live process running the expected
        /// executable and a kill was issued.
        /// </summary>
        private static bool TryKillServerProcessFromPidFile(string expectedServerExecutablePath)
        {
            // Example: C:\Pkg\Server\x.exe resolves to C:\Pkg, so the PID file is
            // C:\Pkg\Runtime\server.pid.
            var runtimeDirectory = Directory.GetParent(expectedServerExecutablePath)?.Parent;
            if (runtimeDirectory == null)
                return false;

            var pidFilePath = Path.Combine(runtimeDirectory.FullName, RuntimeDirectoryName, ServerPidFileName);
            if (!File.Exists(pidFilePath))
                return false;

            // "1234" with trailing whitespace parses; "0", "-5" or non-numeric text is rejected.
            if (!int.TryParse(File.ReadAllText(pidFilePath).Trim(), out var serverProcessId) || serverProcessId <= 0)
            {
                Logger.LogWarning("Ignoring invalid packaged server PID file: " + pidFilePath);
                return false;
            }

            try
            {
                // GetProcessById throws ArgumentException when no process has this ID, which the
                // catch below turns into false.
                using var serverProcess = Process.GetProcessById(serverProcessId);
                // An exited process returns false, so the name scan still runs.
                if (serverProcess.HasExited)
                    return false;

                // Windows can reuse PIDs. Verify the executable path before killing the process.
                if (!IsExpectedServerProcess(serverProcess, expectedServerExecutablePath))
                {
                    Logger.LogWarning("Ignoring PID " + serverProcessId +
                        ": it does not point to the packaged server executable.");
                    return false;
                }
                KillServerProcess(serverProcess, "recorded PID");
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Kills every process whose path matches, not only the first, and returns true if at least
        /// one matched.
        /// </summary>
        private static bool TryKillServerProcessFromExecutablePath(string expectedServerExecutablePath)
        {
            bool foundExpectedProcess = false;
            foreach (var serverProcess in Process.GetProcessesByName(
                         Path.GetFileNameWithoutExtension(expectedServerExecutablePath)))
            {
                // Each Process object from the scan is disposed, including the skipped ones.
                using (serverProcess)
                {
                    if (!IsExpectedServerProcess(serverProcess, expectedServerExecutablePath))
                        continue;

                    foundExpectedProcess = true;
                    KillServerProcess(serverProcess, "exact executable path");
                }
            }

            return foundExpectedProcess;
        }

        /// <summary>
        /// Normalizes both paths and compares them case-insensitively, e.g.
        /// C:\Pkg\Server\..\Server\x.exe equals c:\pkg\server\x.exe.
        /// </summary>
        private static bool IsExpectedServerProcess(Process process, string expectedServerExecutablePath)
        {
            try
            {
                // MainModule can be null or throw when the process cannot be inspected.
                string? actualExecutablePath = process.MainModule?.FileName;
                return !string.IsNullOrWhiteSpace(actualExecutablePath) &&
                       string.Equals(Path.GetFullPath(actualExecutablePath),
                           Path.GetFullPath(expectedServerExecutablePath),
                           StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
            {
                // Access can be denied even when restarting an owned process.
                Logger.LogWarning("Could not inspect process " + process.Id +
                    " while checking server restart: " + ex.Message);
                // A process that cannot be inspected counts as not matching, so it is never
                // killed.
                return false;
            }
        }

        /// <summary>
        /// Issues Kill without waiting for exit; the second log line only means the call returned.
        /// </summary>
        private static void KillServerProcess(Process process, string matchSource)
        {
            Logger.Log("Killing server process " + process.ProcessName +
                " (PID " + process.Id + ", matched by " + matchSource + ").");
            process.Kill();
            Logger.Log("Kill signal sent to server process " + process.ProcessName +
                " (PID " + process.Id + ").");
        }

        /// <summary>
        /// Example: player folder C:\Pkg\Client gives package root C:\Pkg and executable
        /// C:\Pkg\Server\ plus the player executable name.
        /// </summary>
        private static string GetExpectedServerExecutablePath()
        {
            var runtimeDirectory = Directory.GetParent(GetCurrentPlayerDirectory()) ??
                throw new DirectoryNotFoundException("The checker package root could not be resolved.");
            return Path.Combine(runtimeDirectory.FullName, ServerDirectoryName, PlayerExecutableName);
        }

        private static string GetCurrentPlayerDirectory()
        {
            // On a Windows player, Application.dataPath is the _Data folder, so its directory is
            // the folder holding the executable.
            var playerDataDirectory = Path.GetDirectoryName(Application.dataPath);
            if (string.IsNullOrWhiteSpace(playerDataDirectory))
            {
                throw new DirectoryNotFoundException(
                    "The current player directory could not be resolved.");
            }

            return playerDataDirectory;
        }

        /// <summary>
        /// async void means callers cannot await or observe failures, so every exception is caught
        /// and logged here.
        /// </summary>
        public override async void SendDgNotificationPush(IServer server, ClientServer.DgNotificationType type,
            string? playerId,
            IEnumerable<string> tokens, int matchId, string opponentName, GlobalGameSettings? settings,
            ClientServer.GameResultType? result,
            bool? forfeit, bool? isMyTurn = null)
        {
            try
            {
                await SendDgNotificationPushAsync(server, type, playerId, tokens, matchId, opponentName, settings,
                    result,
                    forfeit, isMyTurn);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SendDgNotificationPush) + " ERROR");
            }
        }

        private static async System.Threading.Tasks.Task SendDgNotificationPushAsync(IServer server,
            ClientServer.DgNotificationType type, string? playerId, IEnumerable<string> tokens, int matchId,
            string opponentName, GlobalGameSettings? settings, ClientServer.GameResultType? result,
            bool? forfeit, bool? isMyTurn)
        {
            // Every notification carries these three keys; the type-specific cases below add more.
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "matchId", matchId.ToString() },
                { "opponentName", opponentName },
                { "type", ClientServer.DgNotificationTypeHelper.GetKey(type) },
            };

            string title;
            string body;
            switch (type)
            {
                // The invitation payload also carries the settings as JSON; null settings
                // serialize to the text null.
                case ClientServer.DgNotificationType.INVITATION:
                    title = UiUtils.NotificationsHelper.GetInvitationNotificationTitle();
                    body = UiUtils.NotificationsHelper.GetInvitationNotificationText(opponentName, settings);
                    data.Add("settings", JsonConvert.SerializeObject(settings));
                    break;
                case ClientServer.DgNotificationType.OPPONENT_ASKED_CANCEL:
                    title = UiUtils.NotificationsHelper.GetOpponentAskedCancelNotificationTitle();
                    body = UiUtils.NotificationsHelper.GetOpponentAskedCancelNotificationText(opponentName);
                    break;
                case ClientServer.DgNotificationType.OPPONENT_PLAYED:
                    title = UiUtils.NotificationsHelper.GetYourTurnNotificationTitle();
                    body = UiUtils.NotificationsHelper.GetYourTurnNotificationText(opponentName);
                    break;
                // Requires non-null forfeit and result; otherwise .Value throws, the wrapper logs
                // it, and nothing is sent. forfeit is stored as True or False.
                case ClientServer.DgNotificationType.GAME_ENDED:
                    title = UiUtils.NotificationsHelper.GetGameEndedNotificationTitle();
                    body = UiUtils.NotificationsHelper.GetGameEndedNotificationText(opponentName, result,
                        forfeit!.Value);
                    data.Add("result", ClientServer.GameResultTypeHelper.GetKey(result!.Value));
                    data.Add("forfeit", forfeit.ToString()!);
                    break;
                case ClientServer.DgNotificationType.REMIND_TO_PLAY:
                    title = UiUtils.NotificationsHelper.GetRemindToPlayNotificationTitle();
                    body = UiUtils.NotificationsHelper.GetRemindToPlayNotificationText(opponentName);
                    break;
                // Requires isMyTurn; the assert runs before .Value is read.
                case ClientServer.DgNotificationType.CAN_MAKE_OPP_ABANDON:
                    Tools.AssertTool.AssertNotNull(isMyTurn);
                    title = UiUtils.NotificationsHelper.GetCanMakeOpponentAbandonNotificationTitle(isMyTurn!.Value);
                    body = UiUtils.NotificationsHelper.GetCanMakeOpponentAbandonNotificationText(opponentName,
                        isMyTurn.Value);
                    break;
                default:
                    // An unhandled type throws before any token is contacted.
                    throw new ArgumentOutOfRangeException();
            }

            var tokensToRemove = new List<string>();
            // Blank tokens are skipped and duplicates are sent once; the sends run one after
            // another.
            foreach (var token in tokens.Where(token => !string.IsNullOrWhiteSpace(token)).Distinct())
            {
                // A null result means success; otherwise first holds the message and second says
                // whether the token should be dropped.
                var error = await FcmPushNotificationSender.SendAsync(token, data, matchId, title, body);
                if (error == null)
                    continue;

                var message = error.first;
                // Tokens flagged for removal are collected rather than logged; other failures are
                // logged and the token is kept.
                if (error.second)
                    tokensToRemove.Add(token);
                else
                    Logger.Log("SendGameUpdateNotificationPush ERROR | " + message);
            }

            // One removal call covers all flagged tokens and is made only if there are any.
            if (tokensToRemove.Any())
                server.RemoveNotificationTokens(playerId, tokensToRemove);
        }
    }
}
