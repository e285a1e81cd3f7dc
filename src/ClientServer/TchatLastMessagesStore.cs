/*
 * Keeps the time of the newest chat message for each match and sender, in an in-memory cache
 * guarded by Gate and mirrored to an auxiliary SQLite database. All database work is appended to
 * one chain of continuations held in pending, so initialization, writes and deletes run one at a
 * time in the order they were queued. Initialize creates the tables and imports, once, the newest
 * timestamp per sender from the per-match chat backup files, then loads every stored row into the
 * cache. Record and Remove change the cache at once and queue the matching database change. Enrich
 * reads only the cache, and FlushAsync hands back the tail of the chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Game;
using Mono.Data.Sqlite;
using Tools;
using Utils;

namespace ClientServer
{
    /// <summary>
    /// Date du dernier message de chaque expéditeur, par match, persistée
    /// dans la base serveur auxiliaire.
    /// </summary>
    public static class TchatLastMessagesStore
    {
        /// <summary>
        /// Guards Cache, pending and initialization. Database work runs outside the lock apart from
        /// the short cache merges.
        /// </summary>
        static readonly object Gate = new object();
        /// <summary>
        /// Maps match id to sender id to the newest known timestamp.
        /// </summary>
        static readonly Dictionary<int, Dictionary<string, DateTime>> Cache = new Dictionary<int, Dictionary<string, DateTime>>();
        /// <summary>
        /// Tail of the serial work chain. ContinueWith without options runs after the previous task
        /// whether it succeeded or faulted, so one failure does not stop later work.
        /// </summary>
        static Task pending = Task.CompletedTask;
        static Task initialization;

        static string DbPath => Path.Combine(FileTool.BaseAppDataSystemFolder, "server", "tchat_last_messages.db");

        public static Task PrepareAsync()
        {
            lock (Gate)
            {
                // Initialization is queued again only when it was never started or has faulted. A
                // pending or completed initialization is returned unchanged, so calls from Record
                // and Remove add nothing after the first success.
                if (initialization == null || initialization.IsFaulted)
                {
                    // Chained after pending, so initialization waits for any work already queued.
                    initialization = pending.ContinueWith(_ => Initialize(), TaskScheduler.Default);
                    pending = initialization;
                }
                return initialization;
            }
        }

        static SqliteConnection Open()
        {
            return DatabaseTool.OpenServerAuxiliaryDb(DbPath, "tchat-last-messages", true);
        }

        static void Initialize()
        {
            // The folder has to exist before SQLite can create the database file.
            Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
            using (SqliteConnection db = Open())
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = @"CREATE TABLE IF NOT EXISTS tchat_last_messages (match_id INTEGER, sender_id TEXT, timestamp TEXT, PRIMARY KEY(match_id, sender_id));
                    CREATE TABLE IF NOT EXISTS tchat_metadata (name TEXT PRIMARY KEY)";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT COUNT(*) FROM tchat_metadata WHERE name='history_imported'";
                // The marker row makes the history import run once per database; later starts skip
                // it.
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    // The import and the marker share one transaction. If the import throws, the
                    // transaction is disposed without a commit, and the next Initialize tries the
                    // import again.
                    using (SqliteTransaction transaction = db.BeginTransaction())
                    {
                        string folder = ClassicBaseGameRoom<MatchDgSettingsBackupJson, ClassicDgSettings>.GetTchatDbFolder;
                        if (Directory.Exists(folder))
                        {
                            foreach (string file in Directory.GetFiles(folder, "*.db"))
                            {
                                // Only files whose names parse as integers are read, and that
                                // integer is used as the match id.
                                if (!int.TryParse(Path.GetFileNameWithoutExtension(file), out int matchId))
                                    continue;
                                using (SqliteConnection source = DatabaseTool.OpenDb(file, false, 30))
                                {
                                    if (!DatabaseTool.DoesTableExist(source, TchatLine.TABLE_NAME))
                                        continue;
                                    using (SqliteCommand sourceCmd = source.CreateCommand())
                                    {
                                        // Returns one row per license number with its greatest
                                        // stored timestamp text. Persist then compares it, as a
                                        // parsed date, against any row already saved.
                                        sourceCmd.CommandText = "SELECT license_num, MAX(timestamp) FROM tchat_backup GROUP BY license_num";
                                        using (SqliteDataReader reader = sourceCmd.ExecuteReader())
                                            while (reader.Read())
                                                Persist(db, matchId, reader.GetString(0), reader.GetString(1));
                                    }
                                }
                            }
                        }
                        cmd.CommandText = "INSERT INTO tchat_metadata(name) VALUES ('history_imported')";
                        cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
                // Loads all rows, including the ones just imported. Merge keeps the later of the
                // cached and stored values, so a time recorded while loading is not replaced by an
                // older stored one.
                cmd.CommandText = "SELECT match_id, sender_id, timestamp FROM tchat_last_messages";
                using (SqliteDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        DateTime timestamp = DateTools.ParseTchatTimestamp(reader.GetString(2));
                        lock (Gate) Merge(reader.GetInt32(0), reader.GetString(1), timestamp);
                    }
            }
        }

        /// <summary>
        /// The caller must hold Gate. A sender's time is replaced only by a strictly later one: a
        /// cached 10:00:05 stays when 10:00:03 is merged.
        /// </summary>
        static void Merge(int matchId, string senderId, DateTime timestamp)
        {
            if (!Cache.TryGetValue(matchId, out Dictionary<string, DateTime> senders))
                Cache[matchId] = senders = new Dictionary<string, DateTime>();
            if (!senders.TryGetValue(senderId, out DateTime current) || timestamp > current)
                senders[senderId] = timestamp;
        }

        public static void Record(int matchId, string senderId, DateTime timestamp)
        {
            // Queues initialization ahead of the write task, so the tables exist before the write
            // runs.
            PrepareAsync();
            lock (Gate)
            {
                // An equal or newer cached time ends the call without queuing any database work.
                if (Cache.TryGetValue(matchId, out Dictionary<string, DateTime> senders) && senders.TryGetValue(senderId, out DateTime current) && current >= timestamp)
                    return;
                Merge(matchId, senderId, timestamp);
                pending = pending.ContinueWith(_ =>
                {
                    try
                    {
                        // After a failed initialization, each queued write retries it inline
                        // before persisting.
                        if (initialization.IsFaulted) Initialize();
                        using (SqliteConnection db = Open())
                            Persist(db, matchId, senderId, DateTools.DateToString(timestamp, "yyyy-MM-dd HH:mm:ss.fff"));
                    }
                    catch (Exception ex) { Logger.Log("Error saving tchat timestamp: " + ex); }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Read, compare, then write keeps the stored value moving only forward. An equal or older
        /// timestamp leaves the row unchanged, and a missing row is inserted.
        /// </summary>
        static void Persist(SqliteConnection db, int matchId, string senderId, string timestamp)
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = "SELECT timestamp FROM tchat_last_messages WHERE match_id=@match AND sender_id=@sender";
                cmd.Parameters.AddWithValue("@match", matchId);
                cmd.Parameters.AddWithValue("@sender", senderId);
                if (cmd.ExecuteScalar() is string saved && DateTools.ParseTchatTimestamp(saved) >= DateTools.ParseTchatTimestamp(timestamp))
                    return;
                // The same command is reused for a different statement, so the old parameters are
                // dropped first.
                cmd.Parameters.Clear();
                cmd.CommandText = "INSERT OR REPLACE INTO tchat_last_messages(match_id, sender_id, timestamp) VALUES (@match, @sender, @timestamp)";
                cmd.Parameters.AddWithValue("@match", matchId);
                cmd.Parameters.AddWithValue("@sender", senderId);
                cmd.Parameters.AddWithValue("@timestamp", timestamp);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gives the caller a copy that later merges do not change. With no entry for the match,
        /// info.TchatLastMessages is left as it was.
        /// </summary>
        public static void Enrich(ClassicDgSimpleInfo info)
        {
            lock (Gate)
                if (Cache.TryGetValue(info.MatchId, out Dictionary<string, DateTime> senders))
                    info.TchatLastMessages = new Dictionary<string, DateTime>(senders);
        }

        /// <summary>
        /// The cache entry is removed at once and again inside the queued task. A queued Initialize
        /// can run between the two and load the match's rows back into the cache, and the second
        /// removal drops them again.
        /// </summary>
        public static void Remove(int matchId)
        {
            PrepareAsync();
            lock (Gate)
            {
                Cache.Remove(matchId);
                pending = pending.ContinueWith(_ =>
                {
                    try
                    {
                        lock (Gate) Cache.Remove(matchId);
                        using (SqliteConnection db = Open())
                        using (SqliteCommand cmd = db.CreateCommand())
                        {
                            cmd.CommandText = "DELETE FROM tchat_last_messages WHERE match_id=@match";
                            cmd.Parameters.AddWithValue("@match", matchId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex) { Logger.Log("Error deleting tchat timestamp: " + ex); }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Returns the tail as it is now; work queued after this call is not included.
        /// </summary>
        public static Task FlushAsync()
        {
            lock (Gate) return pending;
        }
    }
}
