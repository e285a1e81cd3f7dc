/*
 * Tracks, for each player and match, the time up to which chat has been read, in an auxiliary
 * SQLite database. All work is appended to one continuation chain in pending, so it runs one task
 * at a time in call order. On a player's first Sync it creates an account row holding a baseline,
 * which needs initialize. Then, for each requested match, it settles a read time from stored
 * reads, earlier unread observations and client-reported times, and returns these in a payload.
 * ObserveUnreadAsync stores the earliest unread message time per match only while the player has
 * no baseline row, and the first Sync uses those times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Game;
using Mono.Data.Sqlite;
using Tools;

namespace ClientServer
{
    /// <summary>Lectures de tchat serveur. La base est auxiliaire.</summary>
    public static class TchatReadsStore
    {
        /// <summary>
        /// Guards pending and InitializedAccounts.
        /// </summary>
        static readonly object Gate = new object();
        static Task pending = Task.CompletedTask;
        /// <summary>
        /// Players known to have a baseline row, so ObserveUnreadAsync can return without queuing
        /// work. The set is filled only in memory, so it starts empty each time the process starts.
        /// </summary>
        static readonly HashSet<string> InitializedAccounts = new HashSet<string>();

        static string DbPath => Path.Combine(FileTool.BaseAppDataSystemFolder, "server", "tchat_reads.db");

        public static Task<DgTchatReadStatePayload> SyncAsync(string playerId, DateTime activation, Dictionary<int, DateTime> reads, int[] matches, bool initialize)
        {
            lock (Gate)
            {
                // The caller gets the task that becomes the new tail, so it faults if Sync throws.
                // Later queued work still runs because ContinueWith ignores the previous task's
                // status.
                Task<DgTchatReadStatePayload> task = pending.ContinueWith(_ => Sync(playerId, activation, reads, matches, initialize), TaskScheduler.Default);
                pending = task;
                return task;
            }
        }

        public static Task ObserveUnreadAsync(string playerId, int matchId, DateTime timestamp)
        {
            lock (Gate)
            {
                if (InitializedAccounts.Contains(playerId))
                    return Task.CompletedTask;
                return pending = pending.ContinueWith(_ =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
                    using (SqliteConnection db = DatabaseTool.OpenServerAuxiliaryDb(DbPath, "tchat-unread-observation", true))
                    using (SqliteCommand cmd = db.CreateCommand())
                    {
                        EnsureSchema(cmd);
                        cmd.CommandText = "SELECT baseline FROM tchat_read_accounts WHERE player_id=@player";
                        cmd.Parameters.AddWithValue("@player", playerId);
                        // Once a baseline exists, observations are no longer recorded for this
                        // player, and the player is cached as initialized.
                        if (cmd.ExecuteScalar() is string)
                        {
                            lock (Gate) InitializedAccounts.Add(playerId);
                            return;
                        }
                        // The command is reused: @player stays bound and @match is added.
                        cmd.CommandText = "SELECT timestamp FROM tchat_unread_observations WHERE player_id=@player AND match_id=@match";
                        cmd.Parameters.AddWithValue("@match", matchId);
                        // Keeps the earliest time: with 10:00 stored, a new 10:05 changes nothing
                        // and a new 09:55 replaces it.
                        if (cmd.ExecuteScalar() is string current && DateTools.ParseTchatTimestamp(current) <= timestamp)
                            return;
                        cmd.CommandText = "INSERT OR REPLACE INTO tchat_unread_observations(player_id,match_id,timestamp) VALUES (@player,@match,@timestamp)";
                        cmd.Parameters.AddWithValue("@timestamp", Format(timestamp));
                        cmd.ExecuteNonQuery();
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// IF NOT EXISTS lets this run on every open without error.
        /// </summary>
        static void EnsureSchema(SqliteCommand cmd)
        {
            cmd.CommandText = @"CREATE TABLE IF NOT EXISTS tchat_read_accounts (player_id TEXT PRIMARY KEY, baseline TEXT NOT NULL);
                CREATE TABLE IF NOT EXISTS tchat_reads (player_id TEXT, match_id INTEGER, timestamp TEXT NOT NULL, PRIMARY KEY(player_id, match_id));
                CREATE TABLE IF NOT EXISTS tchat_unread_observations (player_id TEXT, match_id INTEGER, timestamp TEXT NOT NULL, PRIMARY KEY(player_id, match_id))";
            cmd.ExecuteNonQuery();
        }

        static DgTchatReadStatePayload Sync(string playerId, DateTime activation, Dictionary<int, DateTime> reads, int[] matches, bool initialize)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DbPath));
            using (SqliteConnection db = DatabaseTool.OpenServerAuxiliaryDb(DbPath, "tchat-reads", true))
            using (SqliteCommand cmd = db.CreateCommand())
            {
                EnsureSchema(cmd);
                using (SqliteTransaction transaction = db.BeginTransaction())
                {
                    cmd.CommandText = "SELECT baseline FROM tchat_read_accounts WHERE player_id=@player";
                    cmd.Parameters.AddWithValue("@player", playerId);
                    string existing = cmd.ExecuteScalar() as string;
                    bool created = existing == null;
                    // The exception is thrown inside the open transaction, so nothing is written
                    // and the returned task faults.
                    if (created && !initialize)
                        throw new InvalidOperationException("Tchat reads must be initialized from a complete match list.");
                    // A new baseline goes through Format and back, so it carries only millisecond
                    // precision, like every value read back later.
                    DateTime baseline = DateTools.ParseTchatTimestamp(created ? Format(activation) : existing);
                    if (created)
                    {
                        cmd.CommandText = "INSERT INTO tchat_read_accounts(player_id, baseline) VALUES (@player, @baseline)";
                        cmd.Parameters.AddWithValue("@baseline", Format(baseline));
                        cmd.ExecuteNonQuery();
                    }
                    DgTchatReadStatePayload payload = new DgTchatReadStatePayload { Baseline = baseline, Reads = new Dictionary<int, DateTime>() };
                    foreach (int matchId in matches)
                    {
                        // Parameters are reset for each match because an earlier pass may have
                        // left @timestamp bound.
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@player", playerId);
                        cmd.Parameters.AddWithValue("@match", matchId);
                        cmd.CommandText = "SELECT timestamp FROM tchat_reads WHERE player_id=@player AND match_id=@match";
                        string known = cmd.ExecuteScalar() as string;
                        // A match with no stored read starts at the baseline.
                        DateTime current = known == null ? baseline : DateTools.ParseTchatTimestamp(known);
                        // Only for a new account and a match with no stored row: an observed
                        // unread time moves the read time to one millisecond before it, so that
                        // message still counts as unread. With baseline 12:00:00.000 and
                        // observation 11:30:00.000, the read becomes 11:29:59.999 and is stored.
                        // An observation after the baseline changes nothing.
                        if (created && known == null)
                        {
                            cmd.CommandText = "SELECT timestamp FROM tchat_unread_observations WHERE player_id=@player AND match_id=@match";
                            if (cmd.ExecuteScalar() is string observed)
                            {
                                DateTime read = DateTools.ParseTchatTimestamp(observed).AddMilliseconds(-1);
                                if (read < current)
                                {
                                    current = read;
                                    cmd.CommandText = "INSERT INTO tchat_reads(player_id,match_id,timestamp) VALUES (@player,@match,@timestamp)";
                                    cmd.Parameters.AddWithValue("@timestamp", Format(current));
                                    cmd.ExecuteNonQuery();
                                    // Unbinding @timestamp lets the later write bind it again.
                                    cmd.Parameters.RemoveAt("@timestamp");
                                }
                            }
                        }
                        // A reported time is used only if it is not in the future by the server
                        // clock. For a new account's unsaved match it is always taken, even if
                        // earlier than the baseline; otherwise it must be later than the current
                        // value. With current 10:00, a report of 09:59 is ignored and 10:01 is
                        // stored.
                        if (reads.TryGetValue(matchId, out DateTime reported) && reported <= DateTime.Now && (created && known == null || reported > current))
                        {
                            // Going through Format makes the returned value equal to what is
                            // stored.
                            current = DateTools.ParseTchatTimestamp(Format(reported));
                            cmd.CommandText = "INSERT OR REPLACE INTO tchat_reads(player_id, match_id, timestamp) VALUES (@player,@match,@timestamp)";
                            cmd.Parameters.AddWithValue("@timestamp", Format(current));
                            cmd.ExecuteNonQuery();
                        }
                        payload.Reads[matchId] = current;
                    }
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@player", playerId);
                    // Removes all of the player's observations, not only the listed matches, since
                    // they are needed only before a baseline exists.
                    cmd.CommandText = "DELETE FROM tchat_unread_observations WHERE player_id=@player";
                    cmd.ExecuteNonQuery();
                    transaction.Commit();
                    // The player is marked only after the commit succeeds.
                    lock (Gate) InitializedAccounts.Add(playerId);
                    return payload;
                }
            }
        }

        /// <summary>
        /// The text has millisecond precision; values are read back with ParseTchatTimestamp.
        /// </summary>
        static string Format(DateTime value)
        {
            return DateTools.DateToString(value, "yyyy-MM-dd HH:mm:ss.fff");
        }

        /// <summary>
        /// Returns the tail as it is now; if that last task faulted, the returned task is faulted
        /// too.
        /// </summary>
        public static Task FlushAsync()
        {
            lock (Gate) return pending;
        }
    }
}
