/*
 * Holds the shared file helpers and a lazily created platform instance returned by Get. The app's
 * data paths are cached at startup so that background threads can read them without touching
 * Unity's main-thread-only API. The plain-text debug and lock logs are written under per-file
 * locks. Text that fails to write is kept in memory queues and put in front of the next write.
 * Each log is trimmed once it passes a size limit: servers rotate it to a timestamped backup and
 * clients keep its newer half. The editable licensed-players SQLite file is copied from
 * StreamingAssets on first run, after a build change, or when it is missing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ClientServer;
using JetBrains.Annotations;
using Mono.Data.Sqlite;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;
using Logger = Utils.Logger;

namespace Tools
{
    public abstract class FileTool
    {
        #region Cache

        /// <summary>
        /// Set on the first call to Get and returned by every later call.
        /// </summary>
        private static FileTool _fileTool;

        /// <summary>
        ///     Unity's <c>Application.persistentDataPath</c> is a main-thread-only API and must be read from the main thread.
        ///     We cache the value on the main thread (RuntimeInitializeOnLoad) so that background threads can keep using the DB,
        ///     while <see cref="PersistentDataPath" /> still resolves it off the main thread via the thread dispatcher.
        /// </summary>
        private static volatile string _persistentDataPath;

        /// <summary>
        /// Filled the same way as the persistent path: at startup by CacheUnityPaths, or later by
        /// the TemporaryCachePath getter.
        /// </summary>
        private static volatile string _temporaryCachePath;

        /// <summary>
        /// Runs on the main thread before the first scene loads, so later reads of both paths from
        /// any thread hit the cache instead of dispatching to the main thread.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CacheUnityPaths()
        {
            _persistentDataPath = Application.persistentDataPath;
            _temporaryCachePath = Application.temporaryCachePath;
        }

        /// <summary>
        /// The first call creates a MacFileTool; later calls return that same instance.
        /// </summary>
        [CanBeNull]
        public static FileTool Get()
        {
            if (_fileTool != null)
            {
                return _fileTool;
            }

            _fileTool = new Platforms.Mac.MacFileTool();
            return _fileTool;
        }

        #endregion Cache

        #region Access

        /// <summary>
        /// Storage of the JWT depends on the platform, so each subclass provides it.
        /// </summary>
        public abstract string GetStoredJwt();

        public abstract void UpdateJwt(string jwt);


        /// <summary>
        /// Dispatches to the main thread through ThreadTool.GetOnMainThread only when the cache is
        /// empty. Only a non-empty answer is cached, so an empty result is asked for again on the
        /// next access, and the caller may receive it as is.
        /// </summary>
        public static string PersistentDataPath
        {
            get
            {
                if (!string.IsNullOrEmpty(_persistentDataPath))
                {
                    return _persistentDataPath;
                }

                string path = ThreadTool.GetOnMainThread(() => Application.persistentDataPath);
                if (!string.IsNullOrEmpty(path))
                {
                    _persistentDataPath = path;
                }

                return path;
            }
        }

        /// <summary>
        /// Points at the writable copy of the database in the app data folder;
        /// InitLicenciesDatabaseFile keeps this copy in line with StreamingAssets.
        /// </summary>
        public static string LicensedPlayersEditableFilePath
        {
            get => Path.Combine(BaseAppDataSystemFolder, LicensedPlayersFileName);
        }


        public static string LicensedPlayersFileName => "licencies.db";

        #endregion Access

        #region debugFile

        public static string LogFilePath => Path.Combine(BasePaths.LogDirectoryPath, "log.txt");

        public static string LogLockFilePath => Path.Combine(BasePaths.LogDirectoryPath, "lock_log.txt");

        public static string ServerConnectionPerformanceLogFilePath =>
            Path.Combine(BasePaths.LogDirectoryPath, "server_connection_performance.txt");

        /// <summary>
        /// Built from the current time at each read, to the minute, so a file rotated twice within
        /// one minute gets the same backup name. File.Move then throws because the target exists,
        /// and the cleaner's catch drops that attempt.
        /// </summary>
        private static string BackupLogFilePath => Path.Combine(BasePaths.LogDirectoryPath,
            "log-" + DateTools.DateToString(DateTime.Now, DateTools.GameFileNamePattern) + ".txt");

        private static string BackupLockLogFilePath => Path.Combine(BasePaths.LogDirectoryPath,
            "lock_log-" + DateTools.DateToString(DateTime.Now, DateTools.GameFileNamePattern) + ".txt");

        private static string BackupServerConnectionPerformanceLogFilePath => Path.Combine(BasePaths.LogDirectoryPath,
            "server_connection_performance-"
            + DateTools.DateToString(DateTime.Now, DateTools.GameFileNamePattern) + ".txt");


        private static string KeyboardLogFilePath => Path.Combine(BasePaths.LogDirectoryPath, "keys.txt");

        /// <summary>
        /// Each log file has its own lock, so cleaning, queue draining and writing for one file are
        /// serialized without blocking writers of the other files.
        /// </summary>
        private static object LogLock { get; } = new();
        private static object LockLogLock { get; } = new();
        private static object ServerConnectionPerformanceLogLock { get; } = new();

        /// <summary>
        /// An instance property, so static callers such as GetCustomTmpFile must go through Get().
        /// </summary>
        public string BaseTmpFileStorageFolder => Path.Combine(TemporaryCachePath, "ClassiJeu");

        public static string TemporaryCachePath
        {
            get
            {
                if (!string.IsNullOrEmpty(_temporaryCachePath))
                {
                    return _temporaryCachePath;
                }

                string path = ThreadTool.GetOnMainThread(() => Application.temporaryCachePath);
                if (!string.IsNullOrEmpty(path))
                {
                    _temporaryCachePath = path;
                }

                return path;
            }
        }

        public static string BaseAppDataSystemFolder => PersistentDataPath;

        /// <summary>
        /// Reads the whole file into memory and hashes it, turning each of the 16 MD5 bytes into
        /// two uppercase hex digits (0x0A becomes "0A"), which gives 32 characters. Any failure is
        /// logged and gives null.
        /// </summary>
        public static string ComputeMd5(string filePath)
        {
            string hash = null;
            try
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] checksum = md5.ComputeHash(bytes);
                hash = string.Concat(Array.ConvertAll(checksum, x => x.ToString("X2")));
                Debug.Log(hash);
            }
            catch (Exception e)
            {
                Logger.LogError("ComputeMd5 ERROR | " + e);
            }

            return hash;
        }

        [Pure]
        public static bool DoesFileExist(string path)
        {
            return File.Exists(path);
        }

        [Pure]
        public static bool DoesFolderExist(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// Failures of File.Delete, such as a file held open, are logged and not thrown.
        /// </summary>
        public static void TryDeleteFile(string filePath)
        {
            if (DoesFileExist(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    Utils.Logger.Log(e.ToString());
                }
            }
        }

        /// <summary>
        /// Unlike TryDeleteFile, exceptions from Directory.Delete reach the caller; with
        /// eraseInside false, a folder that is not empty makes it throw.
        /// </summary>
        public static void TryDeleteFolder(string filePath, bool eraseInside)
        {
            if (DoesFolderExist(filePath))
            {
                Directory.Delete(filePath, eraseInside);
            }
        }

        /// <summary>
        /// Creates the temporary folder when needed and throws only if that fails. It returns a
        /// path in that folder named by DatabaseTool.GenerateShortUuid; the file itself is left for
        /// the caller to create.
        /// </summary>
        [NotNull]
        public static string GetCustomTmpFile()
        {
            FileTool fFileTool = Get();
            string tmpDirPath = fFileTool.BaseTmpFileStorageFolder;
            if (!DoesFolderExist(tmpDirPath) && !CreateDirectory(tmpDirPath))
            {
                throw new Exception("Error while custom tmp folder was created.");
            }

            return Path.Combine(tmpDirPath, DatabaseTool.GenerateShortUuid);
        }

        /// <summary>
        /// Directory.CreateDirectory also builds missing parent folders and succeeds when the
        /// folder already exists; only an exception gives false.
        /// </summary>
        public static bool CreateDirectory(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                return false;
            }
        }

        private static bool DoesAppFolderExist()
        {
            return DoesFolderExist(BasePaths.AppDirectoryPath);
        }

        private bool DoesAppDataFolderExist()
        {
            return DoesFolderExist(BaseAppDataSystemFolder);
        }

        private static bool InitAppDirectory()
        {
            return CreateDirectory(BasePaths.AppDirectoryPath);
        }

        private bool InitAppDataFolder()
        {
            return CreateDirectory(BaseAppDataSystemFolder);
        }

        /// <summary>
        /// CREATED means at least one folder was made by this call, EXISTS_YET means both folders
        /// were already there, and NOT_CREATED means a missing folder could not be made.
        /// </summary>
        public enum DirectoryState
        {
            CREATED = 0, NOT_CREATED = 1, EXISTS_YET = 2
        }

        /// <summary>
        /// Both existence checks run before any creation, so the result reflects the state on
        /// entry; the || skips creating a folder that already exists. Example: the app folder
        /// exists and the data folder is missing but gets created, so initOk is true,
        /// filesAlreadyCreated is false, and the result is CREATED.
        /// </summary>
        public DirectoryState CheckAppDirectories()
        {
            bool appFolderExist = DoesAppFolderExist();
            bool appDataFolderExist = DoesAppDataFolderExist();
            bool appFolderCreated = appFolderExist || InitAppDirectory();
            bool appDataFolderCreated = appDataFolderExist || InitAppDataFolder();

            bool initOk = appFolderCreated && appDataFolderCreated;
            if (!initOk)
            {
                return DirectoryState.NOT_CREATED;
            }

            bool filesAlreadyCreated = appFolderExist && appDataFolderExist;
            if (!filesAlreadyCreated)
            {
                return DirectoryState.CREATED;
            }

            return DirectoryState.EXISTS_YET;
        }

        public static string StreamingAssetsDatabaseFilePath =>
            Path.Combine(Application.streamingAssetsPath, "Files", LicensedPlayersFileName);

        /// <summary>
        /// The copy is refreshed when no build number is stored yet (PlayerPrefs gives 0), when
        /// OnlineVersionInfo.IsMoreRecent returns true for the stored and current build numbers, or
        /// when the editable file is absent. The stored build number is not written here.
        /// </summary>
        public void InitLicenciesDatabaseFile()
        {
            // Must run on the Main thread synchronously in order to read int PlayerPrefs
            ThreadTool.RunOnMainThreadSynchronously(() =>
            {
                int storedBuildNumber = PlayerPrefsTool.GetInt(ClientServer.ConnectorManager.Connector.AppStoredBuildNumberKey);
                if (storedBuildNumber == 0 ||
                    OnlineVersionInfo.IsMoreRecent(storedBuildNumber, Platforms.PlatformDependant.Get().BuildNumber) ||
                    !DoesFileExist(LicensedPlayersEditableFilePath))
                {
                    TryDeleteFile(LicensedPlayersEditableFilePath);
                    InitDatabaseFromAssets();
                    // For any reason puts fresh new database from StreamingAssets into app data folder
                }
            });
        }

        /// <summary>
        /// Virtual, so a platform can copy the file another way. Overwrite is true, so any existing
        /// file at the target is replaced.
        /// </summary>
        protected virtual void InitDatabaseFromAssets()
        {
            // For any reason puts fresh new database from StreamingAssets into app data folder
            CreateDirectory(Path.GetDirectoryName(LicensedPlayersEditableFilePath));
            File.Copy(StreamingAssetsDatabaseFilePath, LicensedPlayersEditableFilePath, true);
        }

        /// <summary>
        /// A null message adds no new line, so this call only flushes text waiting in MemoryQueue,
        /// plus the newline WriteLine adds.
        /// </summary>
        public static void LogOldTextIntoDebugFile()
        {
            LogIntoDebugFile(null);
        }

        public static void TryLogIntoLockFile(string message)
        {
            LogIntoLockFile(message);
        }

        public static void TryLogServerConnectionPerformance(string message)
        {
        }

        /// <summary>
        /// If the log folder cannot be made, the message is dropped without being queued. Keyboard
        /// entries go to keys.txt and get no \n of their own.
        /// </summary>
        public static void LogIntoDebugFile(string message, bool keyboard = false)
        {
            string debugDirectoryPath = BasePaths.LogDirectoryPath;
            if (!DoesFolderExist(debugDirectoryPath) && !CreateDirectory(debugDirectoryPath))
            {
                return;
            }

            lock (LogLock)
            {
                TryCleanLogFile();

                string actualMessage =
                    message == null
                        ? ""
                        : DateTools.DateToString(DateTime.Now, "yyyy-MM-ddTHH:mm:ssK") + "|" +
                          StopwatchUtils.CurrentTickTimeMillis() + " > " + message + (keyboard ? "" : "\n");
                // remove all in the queue


                int count = MemoryQueue.Count;
                // The loop is bounded by the count read before it starts. Each dequeued entry is
                // put in front of the text built so far, so a queue holding A then B, with message
                // M, is written as B, A, M.
                for (int i = 0; i < count; i++)
                {
                    if (!MemoryQueue.TryDequeue(out string storedMessage))
                    {
                        break;
                    }

                    actualMessage = storedMessage + actualMessage;
                }

                try
                {
                    WriteIntoFile(keyboard ? KeyboardLogFilePath : LogFilePath, actualMessage, true);
                }
                catch (Exception)
                {
                    // The whole combined text, queued entries included, goes back into the queue,
                    // so the next successful call writes it first.
                    MemoryQueue.Enqueue(actualMessage + "\n");
                    // can't write now, put line back into queue
                }
            }
        }

        /// <summary>
        /// Zero means no check has run yet, so the first log write always checks the size.
        /// </summary>
        private static long LastCleanedLogFileTime { get; set; }

        /// <summary>
        /// Runs its size check at most once every 3 minutes. The timestamp is updated before the
        /// existence check, so a missing file also waits for the next window.
        /// </summary>
        private static void TryCleanLogFile()
        {
            long now = TimeUtils.NowMs();
            if (LastCleanedLogFileTime == 0 || now - LastCleanedLogFileTime >= TimeTool.MinToMs(3))
            {
                LastCleanedLogFileTime = now;
                if (!DoesFileExist(LogFilePath))
                {
                    return;
                }

                long size = new FileInfo(LogFilePath).Length;
                string tmpPath = null;
                // A server or server checker allows 2,000,000 bytes and rotates the log to a
                // timestamped backup. A client allows 1,000,000 bytes and drops the older half of
                // its lines.
                bool connectorServer = ClientServer.ConnectorManager.Connector.IsServer ||
                                       ClientServer.ConnectorManager.Connector.IsServerChecker;
                // Keep a larger horizon on the server
                const int serverThreshold = 2_000_000;
                const int clientThreshold = 1_000_000;
                int maxFileSize = connectorServer ? serverThreshold : clientThreshold;
                if (size > maxFileSize)
                {
                    try
                    {
                        if (connectorServer)
                        {
                            File.Move(LogFilePath, BackupLogFilePath);
                            WriteIntoFile(LogFilePath, "");
                        }
                        else
                        {
                            string[] lines = File.ReadAllLines(LogFilePath);
                            int fileLineCount = lines.Length;
                            // With 9 lines, 9 / 2 = 4 are dropped and the last 5 are kept; the
                            // file is rebuilt in a temporary file first and then moved into place.
                            int toRemoveCount = fileLineCount / 2;
                            int toMoveCount = fileLineCount - toRemoveCount;
                            List<string> toWrite = new List<string>(lines).GetRange(toRemoveCount, toMoveCount);
                            tmpPath = GetCustomTmpFile();
                            File.WriteAllLines(tmpPath, toWrite);
                            TryDeleteFile(LogFilePath);
                            File.Move(tmpPath, LogFilePath);
                        }
                    }
                    catch (Exception)
                    {
                        // Removes the half-written temporary file so failed trims do not leave
                        // files behind; the error itself is dropped.
                        if (tmpPath != null)
                        {
                            TryDeleteFile(tmpPath);
                        }

                        // ignored
                    }
                }
            }
        }

        private static long LastCleanedServerConnectionPerformanceLogFileTime { get; set; }

        /// <summary>
        /// Uses the same 3-minute window as TryCleanLogFile, but only rotates, with a fixed
        /// 2,000,000-byte limit.
        /// </summary>
        private static void TryCleanServerConnectionPerformanceLogFile()
        {
            long now = TimeUtils.NowMs();
            if (LastCleanedServerConnectionPerformanceLogFileTime != 0 &&
                now - LastCleanedServerConnectionPerformanceLogFileTime < TimeTool.MinToMs(3))
            {
                return;
            }

            LastCleanedServerConnectionPerformanceLogFileTime = now;
            if (!DoesFileExist(ServerConnectionPerformanceLogFilePath))
            {
                return;
            }

            long size = new FileInfo(ServerConnectionPerformanceLogFilePath).Length;
            const int maxFileSize = 2_000_000;
            if (size <= maxFileSize)
            {
                return;
            }

            try
            {
                File.Move(ServerConnectionPerformanceLogFilePath, BackupServerConnectionPerformanceLogFilePath);
                WriteIntoFile(ServerConnectionPerformanceLogFilePath, "");
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Has no time window, so every lock-log write reads the file size. Only IsServer rotates
        /// here; a server checker takes the client path and keeps the newer half of its lines.
        /// </summary>
        private static void TryCleanLockLogFile()
        {
            if (DoesFileExist(LogLockFilePath))
            {
                long size = new FileInfo(LogLockFilePath).Length;
                string tmpPath = null;
                if (size > 2_000_000)
                {
                    try
                    {
                        if (ClientServer.ConnectorManager.Connector.IsServer)
                        {
                            File.Move(LogLockFilePath, BackupLockLogFilePath);
                            WriteIntoFile(LogLockFilePath, "");
                        }
                        else
                        {
                            string[] lines = File.ReadAllLines(LogLockFilePath);
                            int fileLineCount = lines.Length;
                            int toRemoveCount = fileLineCount / 2;
                            int toMoveCount = fileLineCount - toRemoveCount;
                            List<string> toWrite = new List<string>(lines).GetRange(toRemoveCount, toMoveCount);
                            tmpPath = GetCustomTmpFile();
                            File.WriteAllLines(tmpPath, toWrite);
                            TryDeleteFile(LogLockFilePath);
                            File.Move(tmpPath, LogLockFilePath);
                        }
                    }
                    catch (Exception)
                    {
                        if (tmpPath != null)
                        {
                            TryDeleteFile(tmpPath);
                        }

                        // ignored
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors LogIntoDebugFile, under LockLogLock and with LockMemoryQueue, but adds no
        /// newline to the message.
        /// </summary>
        private static void LogIntoLockFile(string message)
        {
            string debugDirectoryPath = BasePaths.LogDirectoryPath;
            if (!DoesFolderExist(debugDirectoryPath) && !CreateDirectory(debugDirectoryPath))
            {
                return;
            }

            lock (LockLogLock)
            {
                TryCleanLockLogFile();

                string actualMessage =
                    message == null
                        ? ""
                        : DateTools.DateToString(DateTime.Now, "yyyy-MM-ddTHH:mm:ssK") + "|" +
                          StopwatchUtils.CurrentTickTimeMillis() +
                          " > " + message;
                // remove all in the queue


                int count = LockMemoryQueue.Count;
                for (int i = 0; i < count; i++)
                {
                    if (!LockMemoryQueue.TryDequeue(out string storedMessage))
                    {
                        break;
                    }

                    actualMessage = storedMessage + actualMessage;
                }

                try
                {
                    WriteIntoFile(LogLockFilePath, actualMessage, true);
                }
                catch (Exception)
                {
                    LockMemoryQueue.Enqueue(actualMessage);
                    // can't write now, put line back into queue, no newline at the end to keep read flow
                }
            }
        }

        /// <summary>
        /// Creates the file if it is missing; append false truncates it. WriteLine always adds a
        /// line terminator, so an empty text leaves one empty line. IO errors reach the caller.
        /// </summary>
        public static void WriteIntoFile(string filePath, string text, bool append = false)
        {
            using StreamWriter streamWriter = new StreamWriter(filePath, append);
            streamWriter.WriteLine(text);
        }

        #endregion debugFile

        #region sql

        #region Streaming Assets

        /// <summary>
        /// Resolves the given path inside Application.streamingAssetsPath; when no file is there,
        /// it gives null instead of opening a database.
        /// </summary>
        [CanBeNull]
        public static SqliteConnection OpenAssetsDbFile(string streamingAssetsPath)
        {
            string completePath = Path.Combine(Application.streamingAssetsPath, streamingAssetsPath);
            if (!string.IsNullOrWhiteSpace(completePath) && File.Exists(completePath))
            {
                return DatabaseTool.OpenDb(completePath);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Holds debug-log text that could not be written; LogIntoDebugFile drains it under
        /// LogLock.
        /// </summary>
        private static ConcurrentQueue<string> MemoryQueue { get; } = new();

        private static ConcurrentQueue<string> LockMemoryQueue { get; } = new();

        #endregion sql

        /// <summary>
        /// Walks subfolders first, so files from nested folders are added before the folder's own.
        /// The extension is given without a dot and compared in lower case, and null accepts every
        /// file. Results are appended to the caller's list, which is not cleared. Exceptions from
        /// Directory reach the caller.
        /// </summary>
        public static void ListAllFiles(string baseFolderPath, List<string> files, [CanBeNull] string extension = null)
        {
            foreach (string folderPath in Directory.GetDirectories(baseFolderPath))
            {
                ListAllFiles(folderPath, files, extension);
            }

            string[] filePaths = Directory.GetFiles(baseFolderPath);
            files.AddRange(filePaths.Where(path => extension == null || path.ToLower()
                .EndsWith("." + extension.ToLower())));
        }

        /// <summary>
        /// Returns null here; a subclass may override it to supply a stored URL.
        /// </summary>
        public virtual string GetStoredBaseUrl()
        {
            return null;
        }
    }
}
