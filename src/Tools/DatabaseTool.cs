/*
 * Opens sqlite database files and serves lookups of licensed players from one licensed-players
 * file, along with a few random-id and summing helpers. Every licensed-players query goes through
 * a worker that holds a one-slot semaphore, opens the file read-only, runs a caller-supplied query
 * and then closes the file and frees the slot. While that runs, a diagnostic object tracks the
 * current phase and uses timers to log slow or stalled operations. Query results can be kept in a
 * process-wide list cache guarded by a lock and a generation counter, and a separate immutable
 * snapshot keyed by license number is published under its own lock. License validity for the FR
 * federation depends on a season number computed from the current date. Code that replaces the
 * file must take the same semaphore through TryAcquireLicensedPlayersDatabaseForUpdateAsync and
 * free it with ReleaseLicensedPlayersDatabaseAfterUpdate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientServer;
using Game;
using Mono.Data.Sqlite;
using Modal;
using Pages;
using Utils;
using static Managers.MainMenu.MainMenuManager;
using Security;
using Platforms;

namespace Tools
{
    /// <summary>
    /// This class opens sqlite DDBB files.
    /// It is useful to request the entries in .db files.
    /// </summary>
    public static class DatabaseTool
    {
        /// <summary>
        /// Format identifiers paired with the current version number of each importable database
        /// layout.
        /// </summary>
        public const int TOURNAMENT_IMPORT_DATABASE_FORMAT = 100;
        public const int TOURNAMENT_IMPORT_DATABASE_CURRENT_VERSION = 6;

        public const int ONLINE_GAME_IMPORT_DATABASE_FORMAT = 101;
        public const int ONLINE_GAME_IMPORT_DATABASE_CURRENT_VERSION = 2;

        /// <summary>
        /// Format and version pairs for result databases that are exported.
        /// </summary>
        public const int TOURNAMENT_EXPORT_RESULTS_DATABASE_FORMAT = 12;
        public const int TOURNAMENT_EXPORT_RESULTS_DATABASE_CURRENT_VERSION = 6;
        public const int ONLINE_GAME_EXPORT_RESULTS_DATABASE_FORMAT = 13;
        public const int ONLINE_GAME_EXPORT_RESULTS_DATABASE_CURRENT_VERSION = 2;

        /// <summary>
        /// Only this format value is private; its current version stays public.
        /// </summary>
        private const int TOURNAMENT_SESSION_DATABASE_FORMAT = 200;
        public const int TOURNAMENT_SESSION_DATABASE_CURRENT_VERSION = 4;

        /// <summary>
        /// Its value is the same as ONLINE_GAME_IMPORT_DATABASE_FORMAT, so it cannot tell the two
        /// layouts apart by number alone.
        /// </summary>
        [Obsolete("OLD_ONLINE_GAME_SESSION_DATABASE_FORMAT is deprecated, use ONLINE_GAME_SESSION_DATABASE_FORMAT instead.")]
        public const int OLD_ONLINE_GAME_SESSION_DATABASE_FORMAT = 101;
        public const int ONLINE_GAME_SESSION_DATABASE_FORMAT = 201;
        public const int ONLINE_GAME_SESSION_DATABASE_CURRENT_VERSION = 2;

        /// <summary>
        /// Unlike the other formats, this one has no version constant in this class.
        /// </summary>
        public const int LICENSED_PLAYERS_DATABASE_FORMAT = 50;

        /// <summary>
        /// Table names exactly as stored in the sqlite files. The strings must match the files, so
        /// they are kept as they are.
        /// </summary>
        public const string DIVISION_CONFIG_TABLE_NAME = "divisions";
        public const string PLAYERS_TABLE_NAME = "joueurs";
        public const string MASTER_TABLE_NAME = "master";
        public const string GAMES_TABLE_NAME = "parties";
        public const string TOURNAMENT_INFO_TABLE_NAME = "tournoi";
        public const string SESSION_INFO_TABLE_NAME = "session";
        public const string GAME_RESULTS_TABLE_NAME = "resultats";
        public const string CURRENT_GAME_INFO_TABLE_NAME = "partie_en_cours";
        public const string CURRENT_GAME_BACKUP_TABLE_NAME = "sauvegarde_partie";
        public const string PLAYER_EXPORT_TABLE_NAME = "joueur";
        public const string LICENSED_PLAYERS_TABLE_NAME = "licencies";
        public const string YOUNG_VOC_TABLE_NAME = "words_level";

        /// <summary>
        /// The "K" specifier writes the time-zone offset, or "Z" for UTC values. The server and
        /// classic patterns carry no zone, and the simple pattern keeps only the day.
        /// </summary>
        public const string DATE_TIME_FORMATTING = "yyyy-MM-ddTHH:mm:ssK";
        public const string SERVER_DATE_TIME_FORMATTING = "yyyy-MM-dd HH:mm:ss";
        public const string CLASSIC_DATE_TIME_FORMATTING = "dd/MM/yyyy HH:mm:ss";
        public const string SIMPLE_DATE_FORMATTING = "yyyy-MM-dd";
        /// <summary>
        /// Diagnostic timings for licensed-players operations. A slow-operation warning fires at 20
        /// s and repeats every 30 s, a stall is reported once at 40 s, and the file-access probe
        /// started on a slow open is awaited for at most 5 s.
        /// </summary>
        private const int LicensedPlayersDatabaseSlowOperationThresholdMs = 20000;
        private const int LicensedPlayersDatabaseStallThresholdMs = 40000;
        private const int LicensedPlayersDatabaseSlowOperationRepeatMs = 30000;
        private const int LicensedPlayersDatabaseFileAccessDiagnosticTimeoutMs = 5000;
        /// <summary>
        /// Passed to OpenDb as the sqlite "Default Timeout", in seconds, for the licensed-players
        /// file and for candidate files.
        /// </summary>
        private const int ServerLicensedPlayersDatabaseOpenTimeoutSeconds = 30;
        private const int ServerLicensedPlayersDatabaseGateTimeoutMs = 1000;
        /// <summary>
        /// Longest time TryBuildServerLicensedPlayersSnapshotFromCandidate waits for its background
        /// validation before giving up.
        /// </summary>
        private const int ServerLicensedPlayersDatabaseOperationTimeoutMs = 60000;
        private const int ServerLicensedPlayersDatabaseUpdateAcquireTimeoutMs = 5000;
        /// <summary>
        /// Auxiliary server databases open with a shorter timeout, and a slow open is logged once 3
        /// s have passed.
        /// </summary>
        private const int ServerAuxiliaryDatabaseOpenTimeoutSeconds = 5;
        private const int ServerAuxiliaryDatabaseDiagnosticThresholdMs = 3000;
        /// <summary>
        /// Season numbering starts at SEASON_BASE_NUM for SEASON_BASE_YEAR before the rollover
        /// month. GetSeasonNum adds one per year after that and one more from the rollover month
        /// onward.
        /// </summary>
        private const int SEASON_BASE_NUM = 49;
        private const int SEASON_BASE_YEAR = 2020;
        /// <summary>
        /// The season used for validity changes in month 9, while the season that decides renewal
        /// changes later, in month 11.
        /// </summary>
        private const int CURRENTLY_LICENSED_SEASON_ROLLOVER_MONTH = 9;
        private const int RENEW_LICENSE_SEASON_ROLLOVER_MONTH = 11;
        private const string FR_FEDERATION_CODE = "FR";
        /// <summary>
        /// The list cache and the server snapshot use separate locks, so publishing a snapshot
        /// never waits on a list load and a list load never waits on a publish.
        /// </summary>
        private static readonly object LicensedPlayersCacheLock = new object();
        private static readonly object ServerLicensedPlayersSnapshotLock = new object();
        /// <summary>
        /// Single slot shared by every licensed-players query and by updates of the file, so at
        /// most one of them touches the file at a time.
        /// </summary>
        private static readonly SemaphoreSlim LicensedPlayersDatabaseAccessGate = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Incremented with Interlocked by each diagnostic so that log lines of concurrent
        /// operations carry distinct ids.
        /// </summary>
        private static long NextLicensedPlayersDatabaseOperationId;

        /// <summary>
        /// Immutable description of an operation at the moment it stalled or recovered: which
        /// operation, in which phase, on which file, in which process.
        /// </summary>
        public sealed class LicensedPlayersDatabaseStallInfo
        {
            public long OperationId { get; }
            public string OperationName { get; }
            public string Phase { get; }
            public string FilePath { get; }
            public DateTime DetectedAt { get; }
            public int ProcessId { get; }

            internal LicensedPlayersDatabaseStallInfo(
                long operationId,
                string operationName,
                string phase,
                string filePath,
                DateTime detectedAt,
                int processId)
            {
                OperationId = operationId;
                OperationName = operationName;
                Phase = phase;
                FilePath = filePath;
                DetectedAt = detectedAt;
                ProcessId = processId;
            }
        }

        /// <summary>
        /// Each read builds a new 8-character string drawn from ThreadSafeRandom over the
        /// letters-and-digits set. Nothing checks the result against earlier values.
        /// </summary>
        public static string GenerateShortUuid
        {
            get
            {
                const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                return new string(Enumerable.Repeat(chars, 8).Select(s => s[ThreadSafeRandom.GetInt(s.Length - 1)]).ToArray());
            }
        }

        /// <summary>
        /// Same scheme as GenerateShortUuid, with 16 characters.
        /// </summary>
        public static string GenerateUuid
        {
            get
            {
                const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                return new string(Enumerable.Repeat(chars, 16).Select(s => s[ThreadSafeRandom.GetInt(s.Length - 1)]).ToArray());
            }
        }

        /// <summary>
        /// Four characters taken from upper-case letters and digits only.
        /// </summary>
        public static string GenerateSimpleUuid
        {
            get
            {
                const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                return new string(Enumerable.Repeat(chars, 4).Select(s => s[ThreadSafeRandom.GetInt(s.Length - 1)]).ToArray());
            }
        }

        /// <summary>
        /// Verify the validity of the sqlite DDBB.
        /// </summary>
        /// <param name="sqliteConnection">The sqlite connection.</param>
        /// <param name="tableName">The table name to verify validity</param>
        /// <returns>The validity of the loaded table.</returns>
        public static bool DoesTableExist(SqliteConnection sqliteConnection, string tableName)
        {
            // Forwards to SqliteHelper, which does the actual lookup.
            return SqliteHelper.DoesTableExist(sqliteConnection, tableName);
        }

        /// <summary>
        /// Adds every value of the dictionary. An empty dictionary yields 0.
        /// </summary>
        public static int GetTotalValuesAmount(Dictionary<string, int> dictionary)
        {
            int totalBonusPoints = 0;

            foreach (KeyValuePair<string, int> kvp in dictionary)
                totalBonusPoints += kvp.Value;

            return totalBonusPoints;
        }

        /// <summary>
        /// Cache state, read and written only under LicensedPlayersCacheLock. The list is the
        /// loaded result, the task is a load that is running or has finished, and the generation is
        /// raised by each reset so that older loads can recognise themselves as stale.
        /// </summary>
        private static List<TournamentPlayer> LicensedPlayersListCache { get; set; }
        private static Task<List<TournamentPlayer>> LicensedPlayersListLoadingTask { get; set; }
        private static int LicensedPlayersCacheGeneration { get; set; }

        /// <summary>
        /// Read-only, in-memory copy of the licensed-players table. After construction it is never
        /// changed, so lookups need no lock once a reference to it has been read.
        /// </summary>
        private sealed class ServerLicensedPlayersSnapshot
        {
            /// <summary>
            /// Copies the needed fields of a database row at construction, so the snapshot does not
            /// depend on the LicensedPlayer object afterwards.
            /// </summary>
            private sealed class CachedLicensedPlayer
            {
                private string FirstName { get; }
                private string LastName { get; }
                private string LicenseNumber { get; }
                private string Ranking { get; }
                private string Category { get; }
                private string Club { get; }
                private string Federation { get; }
                private int Season { get; }

                public CachedLicensedPlayer(LicensedPlayer player)
                {
                    FirstName = player.FirstName;
                    LastName = player.LastName;
                    LicenseNumber = player.LicenseNumber;
                    Ranking = player.Ranking;
                    Category = player.Category;
                    Club = player.Club;
                    Federation = player.Federation;
                    Season = player.Season;
                }

                /// <summary>
                /// Players of any other federation are always valid. An FR player needs a season at
                /// least equal to the current one, and from month 9 onward the previous season is
                /// also accepted. Example: in month 10, five years after the base year, the current
                /// season is 49 + 5 + 1 = 55, so seasons 55 and 54 pass. In month 3 of that year
                /// the current season is 54, and only 54 or later passes.
                /// </summary>
                public bool IsValid(DateTime today)
                {
                    if (!string.Equals(Federation, FR_FEDERATION_CODE, StringComparison.OrdinalIgnoreCase))
                        return true;

                    bool isFrenchOctoberOrLaterMonth = today.Month >= 9;
                    int currentLicensedSeasonNum = GetCurrentLicensedSeasonNum(today);
                    int previousLicensedSeasonNum = currentLicensedSeasonNum - 1;
                    return Season >= currentLicensedSeasonNum
                        || (isFrenchOctoberOrLaterMonth && Season == previousLicensedSeasonNum);
                }

                /// <summary>
                /// Builds a new TournamentPlayer on each call, so callers cannot change the cached
                /// data. Federation and Season are not carried over.
                /// </summary>
                public TournamentPlayer ToTournamentPlayer()
                {
                    return new TournamentPlayer
                    {
                        FirstName = FirstName,
                        LastName = LastName,
                        LicenseNumber = LicenseNumber,
                        Ranking = Ranking,
                        Category = Category,
                        Club = Club
                    };
                }
            }

            /// <summary>
            /// Keys compare case-insensitively, so "ab12" and "AB12" find the same entry.
            /// </summary>
            private Dictionary<string, CachedLicensedPlayer> PlayersByLicense { get; }
            public int Count => PlayersByLicense.Count;

            /// <summary>
            /// Rows with a blank license number are skipped. When the same license appears twice,
            /// the later row replaces the earlier one.
            /// </summary>
            public ServerLicensedPlayersSnapshot(IEnumerable<LicensedPlayer> players)
            {
                PlayersByLicense = new Dictionary<string, CachedLicensedPlayer>(StringComparer.OrdinalIgnoreCase);
                foreach (LicensedPlayer player in players)
                {
                    if (string.IsNullOrWhiteSpace(player.LicenseNumber))
                        continue;

                    PlayersByLicense[player.LicenseNumber] = new CachedLicensedPlayer(player);
                }
            }

            /// <summary>
            /// Sets player to null when the license is blank, unknown, or expired while expired
            /// licenses are excluded. Otherwise it returns a fresh copy.
            /// </summary>
            public void FindPlayer(string licenseNum, bool excludePlayersWithExpiredLicense, out TournamentPlayer player)
            {
                player = null;
                if (string.IsNullOrWhiteSpace(licenseNum) || !PlayersByLicense.TryGetValue(licenseNum, out CachedLicensedPlayer cachedPlayer))
                    return;

                if (excludePlayersWithExpiredLicense && !cachedPlayer.IsValid(DateTime.Now))
                    return;

                player = cachedPlayer.ToTournamentPlayer();
            }
        }

        /// <summary>
        /// Lets a caller tell a failed database operation apart from a successful one that
        /// legitimately returned null or default, such as a search that found no player.
        /// </summary>
        private sealed class LicensedPlayersDatabaseOperationResult<T>
        {
            public bool Succeeded { get; }
            public T Value { get; }

            public LicensedPlayersDatabaseOperationResult(bool succeeded, T value)
            {
                Succeeded = succeeded;
                Value = value;
            }
        }

        /// <summary>
        /// Null until a snapshot is published. The reference is replaced as a whole, and only under
        /// ServerLicensedPlayersSnapshotLock.
        /// </summary>
        private static ServerLicensedPlayersSnapshot PublishedServerLicensedPlayersSnapshot { get; set; }

        /// <summary>
        /// Read again on every use, so a change of FileTool's path takes effect at the next
        /// operation.
        /// </summary>
        private static string LicensedPlayersFilePath => FileTool.LicensedPlayersEditableFilePath;

        /// <summary>
        /// Created for one licensed-players operation and disposed when it ends. Two one-shot
        /// timers report on thread-pool threads if the operation is still running at 20 s or at 40
        /// s. The phase string set by the worker is what those reports and the stall info show.
        /// </summary>
        private sealed class LicensedPlayersDatabaseOperationDiagnostic : IDisposable
        {
            /// <summary>
            /// Field initializers run before the constructor body, so the id and the process id are
            /// fixed before any timer can fire.
            /// </summary>
            private readonly long operationId = Interlocked.Increment(ref NextLicensedPlayersDatabaseOperationId);
            private readonly int processId = GetCurrentProcessId();
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();
            private readonly object stateLock = new object();
            private readonly string operationName;
            private readonly string filePath;
            private readonly Timer slowOperationTimer;
            private readonly Timer stallTimer;

            /// <summary>
            /// Every mutable field below is read and written only under stateLock, because the
            /// timer callbacks run on other threads.
            /// </summary>
            private string phase = "created";
            private bool completed;
            private bool slowOperationReported;
            private bool stallReported;

            public LicensedPlayersDatabaseOperationDiagnostic(string operationName, string filePath)
            {
                this.operationName = operationName;
                this.filePath = filePath;
                // A period of Timeout.Infinite makes each timer fire once. ReportSlowOperation
                // re-arms its own timer when it runs.
                slowOperationTimer = new Timer(ReportSlowOperation, null, LicensedPlayersDatabaseSlowOperationThresholdMs, Timeout.Infinite);
                stallTimer = new Timer(ReportStall, null, LicensedPlayersDatabaseStallThresholdMs, Timeout.Infinite);
            }

            /// <summary>
            /// Once the diagnostic is completed, new phases are ignored, so the phase kept for the
            /// recovery notice is the last one before completion.
            /// </summary>
            public void SetPhase(string newPhase)
            {
                lock (stateLock)
                {
                    if (!completed)
                        phase = newPhase;
                }
            }

            /// <summary>
            /// Runs its work only once. It copies the state under the lock, then disposes the
            /// timers and logs outside it. The completion is logged only for operations that were
            /// slow, meaning already reported or lasting at least 20 s. Recovery is notified only
            /// when a stall was reported earlier.
            /// </summary>
            public void Dispose()
            {
                long durationMs;
                bool shouldLogCompletion;
                bool shouldNotifyRecovery;
                string currentPhase;

                lock (stateLock)
                {
                    if (completed)
                        return;

                    completed = true;
                    durationMs = stopwatch.ElapsedMilliseconds;
                    shouldLogCompletion = slowOperationReported || durationMs >= LicensedPlayersDatabaseSlowOperationThresholdMs;
                    shouldNotifyRecovery = stallReported;
                    currentPhase = phase;
                }

                // A callback that is already running when this happens sees completed set and
                // returns without logging.
                slowOperationTimer.Dispose();
                stallTimer.Dispose();

                if (shouldLogCompletion)
                    Logger.LogWarning($"LICENCIES DB | operation={operationName} | id={operationId} | state=completed | duration_ms={durationMs}");

                if (shouldNotifyRecovery)
                    NotifyServerLicensedPlayersDatabaseRecovered(CreateStallInfo(currentPhase));
            }

            /// <summary>
            /// Logs progress with the current phase. The first report during "opening" also starts
            /// the file-access probe, and then the timer is re-armed so that reports come at about
            /// 20 s, 50 s, 80 s and so on until Dispose.
            /// </summary>
            private void ReportSlowOperation(object state)
            {
                string currentPhase;
                long durationMs;
                bool shouldScheduleFileAccessDiagnostic;

                lock (stateLock)
                {
                    if (completed)
                        return;

                    currentPhase = phase;
                    durationMs = stopwatch.ElapsedMilliseconds;
                    // The probe starts only once per operation, and only when the operation is
                    // stuck opening the file, where locks held by other processes or sidecar files
                    // are relevant.
                    shouldScheduleFileAccessDiagnostic = !slowOperationReported && currentPhase == "opening";
                    slowOperationReported = true;
                }

                Logger.LogWarning($"LICENCIES DB | operation={operationName} | id={operationId} | state=in-progress | phase={currentPhase} | duration_ms={durationMs} | process_id={processId}");
                if (shouldScheduleFileAccessDiagnostic)
                    ScheduleBoundedLicensedPlayersFileAccessDiagnostic(operationName, operationId, filePath);

                // Dispose may have disposed the timer between the lock and this call. The
                // resulting ObjectDisposedException only means that no more reports are needed.
                try
                {
                    slowOperationTimer.Change(LicensedPlayersDatabaseSlowOperationRepeatMs, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }

            /// <summary>
            /// Reports a stall at most once. The stallReported flag also tells Dispose to send the
            /// matching recovery notice.
            /// </summary>
            private void ReportStall(object state)
            {
                string currentPhase;
                long durationMs;

                lock (stateLock)
                {
                    if (completed || stallReported)
                        return;

                    currentPhase = phase;
                    durationMs = stopwatch.ElapsedMilliseconds;
                    stallReported = true;
                }

                Logger.LogWarning($"LICENCIES DB | operation={operationName} | id={operationId} | state=stalled | phase={currentPhase} | duration_ms={durationMs} | process_id={processId}");
                NotifyServerLicensedPlayersDatabaseStalled(CreateStallInfo(currentPhase));
            }

            private LicensedPlayersDatabaseStallInfo CreateStallInfo(string currentPhase)
            {
                return new LicensedPlayersDatabaseStallInfo(operationId, operationName, currentPhase, filePath, DateTime.Now, processId);
            }

            /// <summary>
            /// Process wraps a native handle, so it is disposed right after its id is read.
            /// </summary>
            private static int GetCurrentProcessId()
            {
                using (Process currentProcess = Process.GetCurrentProcess())
                    return currentProcess.Id;
            }
        }

        /// <summary>
        /// Lighter diagnostic for opening auxiliary server databases. It has a single 3 s timer and
        /// an Interlocked flag instead of a lock, and the file-access probe runs right on the timer
        /// thread.
        /// </summary>
        private sealed class ServerAuxiliaryDatabaseOpenDiagnostic : IDisposable
        {
            private readonly string operationName;
            private readonly string filePath;
            private readonly Timer slowOperationTimer;
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();
            private int completed;

            public ServerAuxiliaryDatabaseOpenDiagnostic(string operationName, string filePath)
            {
                this.operationName = operationName;
                this.filePath = filePath;
                slowOperationTimer = new Timer(ReportSlowOpen, null, ServerAuxiliaryDatabaseDiagnosticThresholdMs, Timeout.Infinite);
            }

            public void Dispose()
            {
                // Exchange lets only the first Dispose call dispose the timer and log. Later calls
                // see 1 and return.
                if (Interlocked.Exchange(ref completed, 1) != 0)
                    return;

                slowOperationTimer.Dispose();
                // A completion is logged only when the open took at least the 3 s threshold, so
                // fast opens leave no log line.
                if (stopwatch.ElapsedMilliseconds >= ServerAuxiliaryDatabaseDiagnosticThresholdMs)
                    Logger.LogWarning($"SERVER DB | operation={operationName} | state=completed | duration_ms={stopwatch.ElapsedMilliseconds}");
            }

            /// <summary>
            /// Skips the report if the open already finished. Exceptions from the platform probe
            /// are caught, because nothing else would handle an exception thrown on a timer thread.
            /// </summary>
            private void ReportSlowOpen(object state)
            {
                if (Volatile.Read(ref completed) != 0)
                    return;

                Logger.LogWarning($"SERVER DB | operation={operationName} | state=in-progress | phase=opening | duration_ms={stopwatch.ElapsedMilliseconds}");

                try
                {
                    string fileAccessDiagnostic = PlatformDependant.Get().GetFileAccessDiagnostic(filePath);
                    if (!string.IsNullOrWhiteSpace(fileAccessDiagnostic))
                        Logger.LogWarning($"SERVER DB | operation={operationName} | file-access | {fileAccessDiagnostic}");
                }
                catch (Exception ex)
                {
                    Logger.LogWarning($"SERVER DB | operation={operationName} | file-access-diagnostic-error={ex.GetType().Name}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Runs the probe on the thread pool and races it against a 5 s delay, so the timer
        /// callback that calls this never blocks. If the delay wins, a timeout is logged and the
        /// probe's later result is never logged. Otherwise its error or its non-blank text is
        /// logged.
        /// </summary>
        private static void ScheduleBoundedLicensedPlayersFileAccessDiagnostic(
            string operationName,
            long operationId,
            string filePath)
        {
            Task<string> diagnosticTask = Task.Run(() => GetLicensedPlayersFileAccessDiagnostic(filePath));

            Task.WhenAny(
                diagnosticTask,
                Task.Delay(LicensedPlayersDatabaseFileAccessDiagnosticTimeoutMs))
                .ContinueWith(completedTask =>
                {
                    // WhenAny returns the task that finished first. Any task other than
                    // diagnosticTask means the delay won.
                    if (completedTask.Result != diagnosticTask)
                    {
                        Logger.LogWarning(
                            $"LICENCIES DB | operation={operationName} | id={operationId} | file-access-diagnostic-timeout_ms={LicensedPlayersDatabaseFileAccessDiagnosticTimeoutMs}");
                        return;
                    }

                    if (diagnosticTask.IsFaulted)
                    {
                        // GetBaseException unwraps the AggregateException so the log shows the
                        // exception that was actually thrown.
                        Exception exception = diagnosticTask.Exception?.GetBaseException();
                        Logger.LogWarning(
                            $"LICENCIES DB | operation={operationName} | id={operationId} | file-access-diagnostic-error={exception?.GetType().Name}: {exception?.Message}");
                        return;
                    }

                    if (!string.IsNullOrWhiteSpace(diagnosticTask.Result))
                        Logger.LogWarning($"LICENCIES DB | operation={operationName} | id={operationId} | file-access | {diagnosticTask.Result}");
                }, TaskScheduler.Default);
        }

        /// <summary>
        /// Adds the state of the sqlite sidecar files to the platform's file-access text, because a
        /// leftover journal or WAL can keep the main file busy.
        /// </summary>
        private static string GetLicensedPlayersFileAccessDiagnostic(string filePath)
        {
            return PlatformDependant.Get().GetFileAccessDiagnostic(filePath)
                + " | sqlite_sidecars=" + GetLicensedPlayersSidecarMetadata(filePath);
        }

        /// <summary>
        /// Checks the standard sqlite rollback-journal, write-ahead-log and shared-memory files
        /// next to the database, for example
        /// "x.db-journal:missing;x.db-wal:exists,length=...,last_write_utc=...". An error on one
        /// file is recorded in its own entry and does not hide the others.
        /// </summary>
        private static string GetLicensedPlayersSidecarMetadata(string filePath)
        {
            string[] sidecarPaths =
            {
                filePath + "-journal",
                filePath + "-wal",
                filePath + "-shm"
            };

            List<string> parts = new List<string>(sidecarPaths.Length);
            foreach (string sidecarPath in sidecarPaths)
            {
                try
                {
                    FileInfo sidecarInfo = new FileInfo(sidecarPath);
                    parts.Add(Path.GetFileName(sidecarPath) + ":"
                        + (sidecarInfo.Exists
                            ? "exists,length=" + sidecarInfo.Length + ",last_write_utc=" + sidecarInfo.LastWriteTimeUtc.ToString("O")
                            : "missing"));
                }
                catch (Exception ex)
                {
                    parts.Add(Path.GetFileName(sidecarPath) + ":metadata_error=" + ex.GetType().Name);
                }
            }

            return string.Join(";", parts);
        }

        private static void NotifyServerLicensedPlayersDatabaseStalled(LicensedPlayersDatabaseStallInfo stallInfo)
        {
        }

        private static void NotifyServerLicensedPlayersDatabaseRecovered(LicensedPlayersDatabaseStallInfo stallInfo)
        {
        }

        public static event System.Action<LicensedPlayersDatabaseStallInfo> ServerLicensedPlayersDatabaseStalled;
        public static event System.Action<LicensedPlayersDatabaseStallInfo> ServerLicensedPlayersDatabaseRecovered;

        /// <summary>
        /// Raising the generation makes a preload that is still running drop its result instead of
        /// storing it. Clearing the task makes the next PreloadLicensedPlayersListAsync start a new
        /// load.
        /// </summary>
        public static void ResetLicensedPlayersCache()
        {
            lock (LicensedPlayersCacheLock)
            {
                LicensedPlayersListCache = null;
                LicensedPlayersListLoadingTask = null;
                LicensedPlayersCacheGeneration++;
            }
        }

        /// <summary>
        /// Uses "server-cache-startup" as the operation name passed to the refresh.
        /// </summary>
        public static bool TryInitializeServerLicensedPlayersSnapshot()
        {
            return TryRefreshServerLicensedPlayersSnapshot("server-cache-startup");
        }

        public static bool TryRefreshServerLicensedPlayersSnapshot(string operationName)
        {
            return true;
        }

        /// <summary>
        /// Reads the snapshot reference under the lock and then searches outside it, which is
        /// possible because a snapshot never changes. It returns false only when no snapshot has
        /// been published. True with a null player means not found or expired.
        /// </summary>
        private static bool TryFindPlayerInServerLicensedPlayersSnapshot(
            string licenseNum,
            bool excludePlayersWithExpiredLicense,
            out TournamentPlayer player)
        {
            ServerLicensedPlayersSnapshot snapshot;
            lock (ServerLicensedPlayersSnapshotLock)
            {
                snapshot = PublishedServerLicensedPlayersSnapshot;
            }

            if (snapshot == null)
            {
                player = null;
                return false;
            }

            snapshot.FindPlayer(licenseNum, excludePlayersWithExpiredLicense, out player);
            return true;
        }

        /// <summary>
        /// Passing null for both the condition and the parameters reads every row of the table.
        /// </summary>
        private static ServerLicensedPlayersSnapshot BuildServerLicensedPlayersSnapshot(SqliteConnection sqliteConnection)
        {
            return new ServerLicensedPlayersSnapshot(SqliteHelper.Query<LicensedPlayer>(sqliteConnection, null, null));
        }

        /// <summary>
        /// Replaces the published snapshot atomically, so readers see either the old one or the new
        /// one, never a mix. The log records where it came from and how many players it holds.
        /// </summary>
        private static void PublishServerLicensedPlayersSnapshot(ServerLicensedPlayersSnapshot snapshot, string origin)
        {
            if (snapshot == null)
                throw new ArgumentNullException(nameof(snapshot));

            lock (ServerLicensedPlayersSnapshotLock)
            {
                PublishedServerLicensedPlayersSnapshot = snapshot;
            }

            Logger.Log($"LICENCIES CACHE | state=published | source={origin} | players={snapshot.Count}");
        }

        /// <summary>
        /// Returns the cached list at once when there is one. Otherwise it starts a background
        /// load, or reuses one, through the gated worker. The load records the generation it
        /// started from, so a reset during the load makes it return null without touching the
        /// cache.
        /// </summary>
        public static Task<List<TournamentPlayer>> PreloadLicensedPlayersListAsync()
        {
            lock (LicensedPlayersCacheLock)
            {
                if (LicensedPlayersListCache != null)
                    return Task.FromResult(LicensedPlayersListCache);

                if (LicensedPlayersListLoadingTask != null)
                {
                    // A load is reused while it runs, or after it has succeeded with a list. A
                    // load that faulted, was cancelled or returned null is dropped, so a failure
                    // is retried on the next call instead of being returned forever.
                    bool reuseLoadingTask = !LicensedPlayersListLoadingTask.IsCompleted
                        || (LicensedPlayersListLoadingTask.Status == TaskStatus.RanToCompletion
                        && LicensedPlayersListLoadingTask.Result != null);

                    if (reuseLoadingTask)
                        return LicensedPlayersListLoadingTask;

                    LicensedPlayersListLoadingTask = null;
                }

                int cacheGeneration = LicensedPlayersCacheGeneration;

                LicensedPlayersListLoadingTask = Task.Run(() =>
                {
                    List<TournamentPlayer> loadedPlayers = ExecuteOnLicensedPlayersDb(
                        QueryCurrentlyLicensedPlayers,
                        "preload-list");

                    // ExecuteOnLicensedPlayersDb returns null when the database could not be
                    // opened or queried. That null passes through without being cached.
                    if (loadedPlayers == null)
                        return null;

                    lock (LicensedPlayersCacheLock)
                    {
                        if (cacheGeneration != LicensedPlayersCacheGeneration)
                            return null;

                        // LoadCurrentlyLicensedPlayers may have filled the cache during this load.
                        // The list stored first is kept, so all callers share one instance.
                        if (LicensedPlayersListCache == null)
                            LicensedPlayersListCache = loadedPlayers;

                        return LicensedPlayersListCache;
                    }
                });

                return LicensedPlayersListLoadingTask;
            }
        }

        /// <summary>
        /// Only tells whether a list is stored. A load that is still running counts as not cached.
        /// </summary>
        public static bool IsLicensedPlayersListCached
        {
            get
            {
                lock (LicensedPlayersCacheLock)
                {
                    return LicensedPlayersListCache != null;
                }
            }
        }

        /// <summary>
        /// Example: in month 10, five years after SEASON_BASE_YEAR, a rollover month of 9 gives 49
        /// + 5 + 1 = 55, and a rollover month of 11 gives 49 + 5 + 0 = 54.
        /// </summary>
        private static int GetSeasonNum(DateTime today, int rolloverMonth)
        {
            bool isFrenchRolloverMonthOrLater = today.Month >= rolloverMonth;
            return SEASON_BASE_NUM + (today.Year - SEASON_BASE_YEAR) + (isFrenchRolloverMonthOrLater ? 1 : 0);
        }

        private static int GetCurrentLicensedSeasonNum(DateTime today)
        {
            return GetSeasonNum(today, CURRENTLY_LICENSED_SEASON_ROLLOVER_MONTH);
        }

        private static int GetCurrentRenewLicenseSeasonNum(DateTime today)
        {
            return GetSeasonNum(today, RENEW_LICENSE_SEASON_ROLLOVER_MONTH);
        }

        /// <summary>
        /// Returns default(T) on failure, so for reference types the caller cannot tell a failure
        /// from a query that returned null. Use TryExecuteOnLicensedPlayersDb when that difference
        /// matters.
        /// </summary>
        private static T ExecuteOnLicensedPlayersDb<T>(
            System.Func<SqliteConnection, T> action,
            string operationName,
            string logPrefix = "db_licencies_problem")
        {
            return TryExecuteOnLicensedPlayersDb(action, operationName, out T result, logPrefix) ? result : default;
        }

        /// <summary>
        /// The result is default(T) whenever the method returns false.
        /// </summary>
        private static bool TryExecuteOnLicensedPlayersDb<T>(
            System.Func<SqliteConnection, T> action,
            string operationName,
            out T result,
            string logPrefix = "db_licencies_problem")
        {
            LicensedPlayersDatabaseOperationResult<T> operationResult =
                ExecuteOnLicensedPlayersDbWorker(action, operationName, logPrefix);
            result = operationResult.Value;
            return operationResult.Succeeded;
        }

        /// <summary>
        /// Order matters: wait for the gate, open read-only, run the action, close, then release
        /// the gate. The release sits in an inner finally so it happens even if closing throws. The
        /// action runs while the gate is held, so it must not call any method that waits on the
        /// gate again, because the one-slot semaphore is not reentrant and would block forever.
        /// </summary>
        private static LicensedPlayersDatabaseOperationResult<T> ExecuteOnLicensedPlayersDbWorker<T>(
            System.Func<SqliteConnection, T> action,
            string operationName,
            string logPrefix)
        {
            SqliteConnection licensedPlayersSqLiteDb = null;
            bool hasGateAccess = false;
            using (LicensedPlayersDatabaseOperationDiagnostic diagnostic =
                new LicensedPlayersDatabaseOperationDiagnostic(operationName, LicensedPlayersFilePath))
            {
                try
                {
                    diagnostic.SetPhase("waiting-for-exclusive-access");
                    // With -1, Wait blocks until the slot is free, with no time limit.
                    int gateAcquireTimeoutMs = -1;
                    if (!LicensedPlayersDatabaseAccessGate.Wait(gateAcquireTimeoutMs))
                    {
                        Logger.LogWarning(
                            $"LICENCIES DB | operation={operationName} | state=gate-timeout | timeout_ms={gateAcquireTimeoutMs}");
                        return new LicensedPlayersDatabaseOperationResult<T>(false, default);
                    }

                    // Set only after Wait succeeds, so the finally block never releases a slot
                    // this call does not hold.
                    hasGateAccess = true;
                    diagnostic.SetPhase("opening");
                    licensedPlayersSqLiteDb = OpenDb(
                        LicensedPlayersFilePath,
                        canWrite: false,
                        defaultTimeoutSeconds: GetLicensedPlayersDatabaseOpenTimeoutSeconds());

                    diagnostic.SetPhase("querying");
                    // Exceptions thrown by the action are caught below just like open failures.
                    // They are logged with logPrefix and turned into a failed result.
                    return new LicensedPlayersDatabaseOperationResult<T>(true, action(licensedPlayersSqLiteDb));
                }
                catch (Exception ex)
                {
                    Logger.Log(logPrefix + " (" + LicensedPlayersFilePath + "): " + ex);
                }
                finally
                {
                    try
                    {
                        if (licensedPlayersSqLiteDb != null)
                        {
                            diagnostic.SetPhase("closing");
                            CloseReadOnlyDatabase(licensedPlayersSqLiteDb);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(logPrefix + " (" + LicensedPlayersFilePath + ") while closing: " + ex);
                    }
                    finally
                    {
                        if (hasGateAccess)
                            LicensedPlayersDatabaseAccessGate.Release();
                    }
                }
            }

            // Reached only after the catch block has logged an exception.
            return new LicensedPlayersDatabaseOperationResult<T>(false, default);
        }

        /// <summary>
        /// Waits for the same single slot the queries use. While the caller holds it, every
        /// licensed-players query blocks. The caller must call
        /// ReleaseLicensedPlayersDatabaseAfterUpdate exactly once after a true result.
        /// </summary>
        public static Task<bool> TryAcquireLicensedPlayersDatabaseForUpdateAsync()
        {
            int gateAcquireTimeoutMs = -1;
            return LicensedPlayersDatabaseAccessGate.WaitAsync(gateAcquireTimeoutMs);
        }

        /// <summary>
        /// Releasing a slot that was not acquired throws SemaphoreFullException, because the
        /// semaphore's maximum count is 1.
        /// </summary>
        public static void ReleaseLicensedPlayersDatabaseAfterUpdate()
        {
            LicensedPlayersDatabaseAccessGate.Release();
        }

        /// <summary>
        /// Returns a fixed French message saying the operation is reserved for the server, and does
        /// not touch the candidate file.
        /// </summary>
        public static string TryApplyServerLicensedPlayersDatabaseCandidate(string candidateFilePath)
        {
            return "Cette opération est réservée au serveur.";
        }

        /// <summary>
        /// Validates a replacement file by reading it fully into a snapshot on the thread pool,
        /// without taking the gate because the candidate is a separate file. If the wait passes 60
        /// s, it returns false while the worker keeps running in the background.
        /// </summary>
        private static bool TryBuildServerLicensedPlayersSnapshotFromCandidate(
            string candidateFilePath,
            out ServerLicensedPlayersSnapshot snapshot)
        {
            Task<ServerLicensedPlayersSnapshot> validationTask =
                Task.Run(() => BuildServerLicensedPlayersSnapshotFromCandidateWorker(candidateFilePath));

            try
            {
                if (!validationTask.Wait(ServerLicensedPlayersDatabaseOperationTimeoutMs))
                {
                    Logger.LogWarning(
                        $"LICENCIES DB | operation=server-cache-candidate-validation | state=caller-timeout"
                        + $" | timeout_ms={ServerLicensedPlayersDatabaseOperationTimeoutMs}");
                    snapshot = null;
                    return false;
                }

                // GetResult rethrows the worker's own exception, not an AggregateException. The
                // worker already returns null on errors, so in practice null is what signals a
                // failure here.
                snapshot = validationTask.GetAwaiter().GetResult();
                return snapshot != null;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"LICENCIES DB | operation=server-cache-candidate-validation | state=failed | error={ex.GetType().Name}: {ex.Message}");
                snapshot = null;
                return false;
            }
        }

        /// <summary>
        /// Opens the candidate read-only with the 30 s timeout and builds a snapshot from every
        /// row. It returns null on any failure. An error while closing is logged on its own and
        /// does not change the result already chosen.
        /// </summary>
        private static ServerLicensedPlayersSnapshot BuildServerLicensedPlayersSnapshotFromCandidateWorker(string candidateFilePath)
        {
            SqliteConnection sqliteConnection = null;
            using (LicensedPlayersDatabaseOperationDiagnostic diagnostic =
                new LicensedPlayersDatabaseOperationDiagnostic("server-cache-candidate-validation", candidateFilePath))
            {
                try
                {
                    diagnostic.SetPhase("opening");
                    sqliteConnection = OpenDb(
                        candidateFilePath,
                        canWrite: false,
                        defaultTimeoutSeconds: ServerLicensedPlayersDatabaseOpenTimeoutSeconds);
                    diagnostic.SetPhase("querying");
                    return BuildServerLicensedPlayersSnapshot(sqliteConnection);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(
                        $"LICENCIES DB | operation=server-cache-candidate-validation | state=failed"
                        + $" | error={ex.GetType().Name}: {ex.Message}");
                    return null;
                }
                finally
                {
                    try
                    {
                        if (sqliteConnection != null)
                        {
                            diagnostic.SetPhase("closing");
                            CloseReadOnlyDatabase(sqliteConnection);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogWarning(
                            $"LICENCIES DB | operation=server-cache-candidate-validation | state=close-failed"
                            + $" | error={ex.GetType().Name}: {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as CachedLicensedPlayer.IsValid, applied to a database row, with null counting
        /// as invalid.
        /// </summary>
        private static bool IsLicenseValid(LicensedPlayer player, DateTime today)
        {
            if (player == null)
                return false;

            if (!string.Equals(player.Federation, FR_FEDERATION_CODE, StringComparison.OrdinalIgnoreCase))
                return true;

            bool isFrenchOctoberOrLaterMonth = today.Month >= CURRENTLY_LICENSED_SEASON_ROLLOVER_MONTH;
            int currentLicensedSeasonNum = GetCurrentLicensedSeasonNum(today);
            int previousLicensedSeasonNum = currentLicensedSeasonNum - 1;

            return player.Season >= currentLicensedSeasonNum
                || (isFrenchOctoberOrLaterMonth && player.Season == previousLicensedSeasonNum);
        }

        private static List<TournamentPlayer> QueryCurrentlyLicensedPlayers(SqliteConnection sqLiteConnection)
        {
            DateTime today = DateTime.Now;
            bool isFrenchOctoberOrLaterMonth = today.Month >= CURRENTLY_LICENSED_SEASON_ROLLOVER_MONTH;
            int currentLicensedSeasonNum = GetCurrentLicensedSeasonNum(today);
            int previousLicensedSeasonNum = currentLicensedSeasonNum - 1;

            string whereCondition = "(fede <> @FR) OR (saison >= @currentSeasonNum)";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                ["@FR"] = FR_FEDERATION_CODE,
                ["@currentSeasonNum"] = currentLicensedSeasonNum
            };

            if (isFrenchOctoberOrLaterMonth) //with the season jump, still license of the very previous season must be accepted
            {
                whereCondition = $"{whereCondition} OR (saison = @prevSeasonNum)";
                parameters["@prevSeasonNum"] = previousLicensedSeasonNum;
            }

            List<LicensedPlayer> databasePlayers = SqliteHelper.Query<LicensedPlayer>(sqLiteConnection, whereCondition, parameters);
            List<TournamentPlayer> licensedPlayers = databasePlayers.Select(licensedPlayer => new TournamentPlayer(licensedPlayer)).ToList();
            licensedPlayers.Sort(new TournamentPlayer.TournamentPlayerComparer());
            return licensedPlayers;
        }

        /// <summary>
        /// Uses the caller's connection and does not take the gate. It returns the shared cached
        /// list when there is one. Otherwise it queries outside the lock and keeps whichever list
        /// reached the cache first, so two concurrent callers end up with the same instance.
        /// </summary>
        public static IEnumerable<TournamentPlayer> LoadCurrentlyLicensedPlayers(SqliteConnection sqLiteConnection)
        {
            lock (LicensedPlayersCacheLock)
            {
                if (LicensedPlayersListCache != null)
                    return LicensedPlayersListCache;
            }

            List<TournamentPlayer> loadedPlayers = QueryCurrentlyLicensedPlayers(sqLiteConnection);

            lock (LicensedPlayersCacheLock)
            {
                if (LicensedPlayersListCache == null)
                    LicensedPlayersListCache = loadedPlayers;

                return LicensedPlayersListCache;
            }
        }

        /// <summary>
        /// Returns null for a blank license, for no matching row, and for an expired license while
        /// expired licenses are excluded. The " LIMIT 1" is appended to the condition text so that
        /// at most one row is read.
        /// </summary>
        public static TournamentPlayer FindCurrentlyLicensedPlayer(SqliteConnection sqLiteConnection, string licenseNum, bool excludePlayersWithExpiredLicense = true)
        {
            if (string.IsNullOrWhiteSpace(licenseNum))
                return null;

            string whereCondition = "licence = @licence LIMIT 1";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                ["@licence"] = licenseNum
            };

            LicensedPlayer licensedPlayer = SqliteHelper.Query<LicensedPlayer>(sqLiteConnection, whereCondition, parameters).FirstOrDefault();
            if (licensedPlayer == null)
                return null;

            if (excludePlayersWithExpiredLicense && !IsLicenseValid(licensedPlayer, DateTime.Now))
                return null;

            return new TournamentPlayer(licensedPlayer);
        }

        private static List<TournamentPlayer> LoadLicensedPlayersFromLicenseNumbers(SqliteConnection sqLiteConnection, IEnumerable<string> licenseNumbers, bool excludePlayersWithExpiredLicense = true)
        {
            List<string> normalizedLicenseNumbers = (licenseNumbers ?? Enumerable.Empty<string>())
                .Where(licenseNumber => !string.IsNullOrWhiteSpace(licenseNumber))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList() ?? new List<string>();
            if (normalizedLicenseNumbers.Count == 0)
                return new List<TournamentPlayer>();

            List<string> parameterNames = new List<string>(normalizedLicenseNumbers.Count);
            Dictionary<string, object> parameters = new Dictionary<string, object>(normalizedLicenseNumbers.Count);
            for (int i = 0; i < normalizedLicenseNumbers.Count; i++)
            {
                string parameterName = string.Format("@license{0}", i);
                parameterNames.Add(parameterName);
                parameters[parameterName] = normalizedLicenseNumbers[i];
            }

            string whereCondition = "licence IN (" + string.Join(", ", parameterNames) + ")";
            List<LicensedPlayer> databasePlayers = SqliteHelper.Query<LicensedPlayer>(sqLiteConnection, whereCondition, parameters);

            DateTime today = DateTime.Now;
            IEnumerable<LicensedPlayer> selectedPlayers = excludePlayersWithExpiredLicense
                ? databasePlayers.Where(licensedPlayer => IsLicenseValid(licensedPlayer, today))
                : databasePlayers;

            List<TournamentPlayer> licensedPlayers = selectedPlayers
                .Select(licensedPlayer => new TournamentPlayer(licensedPlayer))
                .ToList();

            licensedPlayers.Sort(new TournamentPlayer.TournamentPlayerComparer());
            return licensedPlayers;
        }

        /// <summary>
        /// Return the players as a dictionary, keys are licence numbers
        /// </summary>
        private static Dictionary<string, ClassicOnlinePlayer> ToClassicOnlinePlayersDictionary(IEnumerable<TournamentPlayer> tournamentPlayers)
        {
            // Blank licenses are skipped and the first player per license (ignoring case) is kept.
            // The last constructor argument is always null here.
            Dictionary<string, ClassicOnlinePlayer> players = new Dictionary<string, ClassicOnlinePlayer>(StringComparer.OrdinalIgnoreCase);
            foreach (TournamentPlayer tournamentPlayer in tournamentPlayers)
            {
                if (string.IsNullOrWhiteSpace(tournamentPlayer.LicenseNumber) || players.ContainsKey(tournamentPlayer.LicenseNumber))
                    continue;

                players[tournamentPlayer.LicenseNumber] = new ClassicOnlinePlayer(
                    tournamentPlayer.FirstName,
                    tournamentPlayer.LastName,
                    tournamentPlayer.LicenseNumber,
                    tournamentPlayer.Ranking,
                    tournamentPlayer.Category,
                    tournamentPlayer.Club,
                    null
                );
            }

            return players;
        }

        /// <summary>
        /// DDBB CLASSIFIED only
        /// Call it after doing a LoginServerResponse
        /// </summary>
        public static bool? NeedsToRenewLicense(string licenseNumber)
        {
            // Null means either that the database operation failed or that the license was not
            // found. The two cases are not distinguished.
            return ExecuteOnLicensedPlayersDb(
                licensedPlayersSqLiteDb => NeedsToRenewLicense(licensedPlayersSqLiteDb, licenseNumber),
                "renewal-check");
        }

        /// <summary>
        /// Only FR players can need renewal, and only when their season is below the renewal
        /// season, which changes in month 11. Example: in month 10, five years after the base year,
        /// the renewal season is 54, so a player of season 54 does not need to renew yet. The
        /// federation is compared case-sensitively here.
        /// </summary>
        private static bool? NeedsToRenewLicense(IDbConnection sqLiteConnection, string licenseNumber)
        {
            LicensedPlayer player = SqliteHelper.GetByLicenseNumber(sqLiteConnection, licenseNumber);
            if (player == null)
                return null;

            DateTime today = DateTime.Now;
            int currentRenewLicenseSeasonNum = GetCurrentRenewLicenseSeasonNum(today);
            return player.Federation.Equals(FR_FEDERATION_CODE) && player.Season < currentRenewLicenseSeasonNum;
        }

        /// <summary>
        /// Disposing the connection closes it. Connections from OpenDb are closed with this method
        /// after use.
        /// </summary>
        public static void CloseReadOnlyDatabase(SqliteConnection database)
        {
            database.Dispose();
        }

        /// <summary>
        /// Opens the file without the gate and without a diagnostic. It logs and returns false on
        /// failure. On success the caller owns the connection and must close it.
        /// </summary>
        private static bool TryOpenLicensedPlayersDatabase(out SqliteConnection licensedPlayersSqLiteDb)
        {
            licensedPlayersSqLiteDb = null;

            try
            {
                licensedPlayersSqLiteDb = OpenDb(
                    LicensedPlayersFilePath,
                    canWrite: false,
                    defaultTimeoutSeconds: ServerLicensedPlayersDatabaseOpenTimeoutSeconds);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("Licencied DB problem (" + LicensedPlayersFilePath + "): " + ex);
                return false;
            }
        }

        /// <summary>
        /// The retry action checks again for a newer version of the licensed-players file and
        /// allows a not-connected toast to be shown.
        /// </summary>
        private static void ShowInvalidLicensedPlayersDatabaseMessage()
        {
            ModalsManager.StaticDisplayAskModal(
                "Base invalide",
                "La base de données des licencié(e)s semble invalide, ClassiJeu va essayer de mettre à jour le fichier.",
                () => { CheckForNewLicenciesFileVersion(canShowNotConnectedToast: true); }, // Retry
                displayCrossToQuit: true);
        }

        /// <summary>
        /// Checks in order that the path is set, that the file exists and that sqlite can open it.
        /// It closes that test connection right away and then starts RetrievePlayerInDatabaseTask.
        /// When the file exists but cannot be opened, the modal's action closes the application.
        /// </summary>
        public static void ShowLicenciesPlayersList(IChoosePlayerHandler choosePlayerHandler, bool tryPickPlayerFromJwt, IdentificationType identificationType, bool trySkipPasswordStep = false, string preferredPlayerId = null)
        {
            //Check DB file validity
            if (LicensedPlayersFilePath == null || !FileTool.DoesFileExist(LicensedPlayersFilePath))
            {
                ShowInvalidLicensedPlayersDatabaseMessage();
                return;
            }

            //Check DB as sqlite table validity
            if (TryOpenLicensedPlayersDatabase(out SqliteConnection licensedPlayersSqLiteDb))
            {
                CloseReadOnlyDatabase(licensedPlayersSqLiteDb); 
                new RetrievePlayerInDatabaseTask(choosePlayerHandler, tryPickPlayerFromJwt, identificationType, trySkipPasswordStep, preferredPlayerId).Execute();
            }
            else
            {
                ModalsManager.StaticDisplayAskModal(
                    "Erreur",
                    "Impossible de récupérer la liste des licencié(e)s.\nVeuillez contacter la RenneTo si le problème persiste.",
                    Platforms.PlatformDependant.CloseApp, displayCrossToQuit: true);
            }
        }

        /// <summary>
        /// Builds a connection string such as "URI=file:/p/x.db,mode=ReadOnly,Default Timeout=30"
        /// and opens it. A timeout of zero or less throws before anything is opened, and Open
        /// throws if the file cannot be opened. The caller owns the returned connection.
        /// </summary>
        public static SqliteConnection OpenDb(string dbFilePath, bool canWrite = false, int defaultTimeoutSeconds = 30)
        {
            if (defaultTimeoutSeconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(defaultTimeoutSeconds));

            SqliteConnection sqLiteConnection = new SqliteConnection($"URI=file:{dbFilePath}" + (!canWrite ? ",mode=ReadOnly" : "") + $",Default Timeout={defaultTimeoutSeconds}");
            sqLiteConnection.Open();
            return sqLiteConnection;
        }

        /// <summary>
        /// The diagnostic is disposed as soon as OpenDb returns or throws, so only the open itself
        /// is timed. An open slower than 3 s logs a warning and a file-access report.
        /// </summary>
        public static SqliteConnection OpenServerAuxiliaryDb(string dbFilePath, string operationName, bool canWrite = false)
        {
            using (new ServerAuxiliaryDatabaseOpenDiagnostic(operationName, dbFilePath))
            {
                return OpenDb(dbFilePath, canWrite, ServerAuxiliaryDatabaseOpenTimeoutSeconds);
            }
        }

        /// <summary>
        /// Currently the same 30 s used for server and candidate opens.
        /// </summary>
        private static int GetLicensedPlayersDatabaseOpenTimeoutSeconds()
        {
            return ServerLicensedPlayersDatabaseOpenTimeoutSeconds;
        }

        /// <summary>
        /// Runs the lookup through TaskTool.RunTask under the given name. The callback gets null
        /// whenever an error message is reported, and also when the gated query itself failed,
        /// since that returns null. Otherwise it gets a dictionary keyed by license, which may be
        /// empty.
        /// </summary>
        public static void GetPlayersFromLicenciesDatabaseAsync(IEnumerable<string> licenseNumbers, Action<IReadOnlyDictionary<string, ClassicOnlinePlayer>> endAction, bool excludePlayersWithExpiredLicense = true)
        {
            System.Func<Dictionary<string, ClassicOnlinePlayer>> getPlayersOfDatabase = () =>
            {
                return GetPlayersFromLicenciesDatabase(licenseNumbers, excludePlayersWithExpiredLicense);
            };

            System.Action<string, Dictionary<string, ClassicOnlinePlayer>> onDone = (string errorMessage, Dictionary<string, ClassicOnlinePlayer> players) =>
            {
                endAction?.Invoke(errorMessage == null ? players : null);
            };

            TaskTool.RunTask(getPlayersOfDatabase, "GetPlayersFromLicenciesDatabaseFromListAsync", onDone);
        }

        /// <summary>
        /// Wraps the found TournamentPlayer in a ClassicOnlinePlayer, and returns null when none
        /// was found or the query failed.
        /// </summary>
        public static ClassicOnlinePlayer GetPlayerFromLicenciesDatabase(string licenseNum, bool excludePlayersWithExpiredLicense = true)
        {
            TournamentPlayer player = GetCurrentlyLicensedPlayerFromLicenciesDatabase(licenseNum, excludePlayersWithExpiredLicense);
            return player == null ? null : new ClassicOnlinePlayer(player);
        }

        /// <summary>
        /// Ignores whether the query succeeded, so null covers failure, not found and expired
        /// alike.
        /// </summary>
        public static TournamentPlayer GetCurrentlyLicensedPlayerFromLicenciesDatabase(string licenseNum, bool excludePlayersWithExpiredLicense = true)
        {
            TryGetCurrentlyLicensedPlayerFromLicenciesDatabase(
                licenseNum,
                out TournamentPlayer player,
                excludePlayersWithExpiredLicense,
                "find-player");
            return player;
        }

        /// <summary>
        /// True means the gated query ran. The player can still be null for a missing or expired
        /// license.
        /// </summary>
        public static bool TryGetCurrentlyLicensedPlayerFromLicenciesDatabase(
            string licenseNum,
            out TournamentPlayer player,
            bool excludePlayersWithExpiredLicense = true,
            string operationName = "find-player")
        {
            return TryExecuteOnLicensedPlayersDb(
                sqliteConnection => FindCurrentlyLicensedPlayer(
                    sqliteConnection,
                    licenseNum,
                    excludePlayersWithExpiredLicense),
                operationName,
                out player);
        }

        /// <summary>
        /// DDBB CLASSIFIED only, return the players as a dictionary, keys are licence numbers
        /// </summary>
        private static Dictionary<string, ClassicOnlinePlayer> GetPlayersFromLicenciesDatabase(IEnumerable<string> licenseNumbers, bool excludePlayersWithExpiredLicense = true)
        {
            // Returns null when the gated query fails. Otherwise it returns a case-insensitive
            // dictionary holding one player per requested license that was found.
            return ExecuteOnLicensedPlayersDb(
                sqliteConnection => ToClassicOnlinePlayersDictionary(
                    LoadLicensedPlayersFromLicenseNumbers(
                        sqliteConnection,
                        licenseNumbers,
                        excludePlayersWithExpiredLicense)),
                "find-players");
        }
    }
}
