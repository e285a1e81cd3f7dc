/*
 * Keeps a backup of a match against a bot in a SQLite file chosen by the level of the room's first
 * bot, and rebuilds it later so the match can be resumed. StartGame deletes any earlier file and
 * writes one local_match row. RecordRound, NextRound, AdditionalMinute, EndGame and UpdateLiveTime
 * each load that row under BackupDbLock, change it in memory through LocalMatchTable and rewrite
 * it with SaveGame, so they need StartGame to have run first. Failures travel as strings; room
 * callbacks report them on the main thread through OnPostExecute. TryLoadMatch turns the row back
 * into match info, and the JSON classes below describe the settings and players stored in it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Tools;
using Utils;
using Game;
using Board;
using TalreLia.connection.clientserver;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerBackup
{
    /// <summary>
    /// Game settings as written into the backup row, each property under the short JSON key named
    /// by its JsonProperty attribute.
    /// </summary>
    [Serializable]
    public class GameSettingsInBackupJson
    {
        [JsonConstructor]
        public GameSettingsInBackupJson(bool isJokerGame, int maxPlayedLettersNumber, int pulledLetterNumber, int odsNum,
            Dictionary<int, int> bonusValues)
        {
            IsJokerGame = isJokerGame;
            MaxPlayedLettersNumber = maxPlayedLettersNumber;
            PulledLetterNumber = pulledLetterNumber;
            OdsNum = odsNum;
            // The bonus values stay in their simplified int-to-int form here and are only expanded
            // when GameSettings is read.
            ScrabbleBonusValues = bonusValues;
        }

        [JsonProperty("joker")]
        public bool IsJokerGame { get; set; }

        [JsonProperty("nb_jouees")]
        public int MaxPlayedLettersNumber { get; set; }

        [JsonProperty("nb_tirees")]
        public int PulledLetterNumber { get; set; }

        [JsonProperty("ods")]
        public int OdsNum { get; set; }

        [JsonProperty("primes")]
        public Dictionary<int, int> ScrabbleBonusValues { get; set; }

        /// <summary>
        /// Built anew on every read and never serialized: it passes the pulled count first, then
        /// the played count, then the expanded bonus values, while IsJokerGame and OdsNum are not
        /// used.
        /// </summary>
        [JsonIgnore]
        public GameSettings GameSettings =>
            new GameSettings(PulledLetterNumber, MaxPlayedLettersNumber,
                TalreLia.utils.ScrabbleBonusValues.BuildFromSimplifiedValues(ScrabbleBonusValues));
    }

    /// <summary>
    /// Adds the initial and the current letter bag, each kept as one string under its own key, to
    /// the stored settings.
    /// </summary>
    [Serializable]
    public class GameSettingsOutBackupJson : GameSettingsInBackupJson
    {
        [JsonConstructor]
        public GameSettingsOutBackupJson(bool isJokerGame, int maxPlayedLettersNumber, int pulledLetterNumber,
            int odsNum, Dictionary<int, int> bonusValues,
            string baseLettersPull, string lettersPull)
            : base(isJokerGame, maxPlayedLettersNumber, pulledLetterNumber, odsNum, bonusValues)
        {
            BaseLettersPull = baseLettersPull;
            LettersPull = lettersPull;
        }

        [JsonProperty("sac_initial")]
        public string BaseLettersPull { get; set; }

        [JsonProperty("sac")]
        public string LettersPull { get; set; }
    }

    /// <summary>
    /// Settings plus the rounds played so far, keyed by an int; LoadMatch reads this shape back
    /// through GameSettingsWithRounds.
    /// </summary>
    [Serializable]
    public class GameWithRoundSettingsBackupJson : GameSettingsInBackupJson
    {
        [JsonConstructor]
        public GameWithRoundSettingsBackupJson(bool isJokerGame, int maxPlayedLettersNumber, int pulledLetterNumber,
            int odsNum, Dictionary<int, int> bonusValues, Dictionary<int, GameRoundInBackupJson> rounds) : base(
            isJokerGame, maxPlayedLettersNumber, pulledLetterNumber, odsNum, bonusValues)
        {
            Rounds = rounds;
        }

        /// <summary>
        /// Rounds has only a getter, so it is filled by the constructor during deserialization and
        /// cannot be replaced afterwards.
        /// </summary>
        [JsonProperty("coups")]
        public Dictionary<int, GameRoundInBackupJson> Rounds { get; }
    }

    public static class LocalServerBackup
    {
        /// <summary>
        /// Recomputed on every access: the app data folder combined with server and bot_backup.
        /// </summary>
        private static string GetBackupDbFolder => System.IO.Path.Combine(FileTool.BaseAppDataSystemFolder, "server", "bot_backup");
        /// <summary>
        /// Shared by every read and write of the backup files. C# lock is reentrant on the same
        /// thread, so ResetGame and the other methods can take it again while their caller already
        /// holds it.
        /// </summary>
        private static object BackupDbLock { get; } = new object();
        
        /// <summary>
        /// Does the database work on the calling thread and queues only the error report to the
        /// main thread. Every bot room whose first bot has the same level writes to the same file,
        /// so a new game replaces whatever was stored for that level.
        /// </summary>
        public static void StartGame(ClassicServer server, ClassicGameRoom gameRoom, ClassicSettings settings, ClassicTimeSettings timeSettings, bool isJokerGame, GameSettings gameSettings, int odsNum, ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> playersInfos, List<string> playersOrder, ConcurrentDictionary<string, HandLetters> playersHandLetters, IEnumerable<char> baseLettersPull, IEnumerable<char> lettersPull)
        {
            // First throws InvalidOperationException when the room has no bot id.
            string botId = gameRoom.BotPlayerIds.First();
            string filePath = GetBotBackupDbFilePath(botId);
            // A null path means the backup folder could not be created; the error is reported
            // without touching any file.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                CreateMatchResponse response = new CreateMatchResponse("Le dossier de sauvegarde n'a pas pu être créé.");
                ThreadTool.RunOnMainThreadAsynchronously(() =>
                {
                    OnPostExecute(server, "start_game", gameRoom, response.ErrorMessage);
                });
                return;
            }
            // Set inside the lock and captured by the closure below, so the main thread sees the
            // value from this call.
            string errorMessage;
            lock (BackupDbLock)
            {
                // Deleting the file first lets CreateGame find no local_match table; a table that
                // still exists makes CreateGame return an error instead of writing.
                ResetGame(botId);
                MatchSettingsBackupJson matchSettingsBackupJson =
                    ServerBackupCreateGame.GetMatchSettings("", settings, timeSettings);
                GameSettingsInBackupJson gameSettingsBackupJson =
                    ServerBackupCreateGame.GetGameSettings(isJokerGame, gameSettings, odsNum, baseLettersPull, lettersPull);
                List<PlayerInfoInBackupJson> playersInfoInBackupJson =
                    GetPlayersInfoInList(playersInfos, playersOrder, playersHandLetters);
                // Exceptions raised by CreateGame are not caught here; they leave StartGame, and
                // the lock statement releases BackupDbLock on the way out.
                errorMessage = CreateGame(filePath, matchSettingsBackupJson, gameSettingsBackupJson,
                    playersInfoInBackupJson);
            }
            ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                OnPostExecute(server, "start_game", gameRoom, errorMessage);
            });
        }

        /// <summary>
        /// Looks up each id from playersOrder in both dictionaries; an id missing from either makes
        /// the indexer throw KeyNotFoundException. Each entry starts as the bot, licencie or
        /// not-licencie form picked by NewInstance, with the hand as a string, and then gets the
        /// names and zeros for state, team and forfeit round.
        /// </summary>
        private static List<PlayerInfoInBackupJson> GetPlayersInfoInList(ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> playersInfos, IEnumerable<string> playersOrder, ConcurrentDictionary<string, HandLetters> playersHandLetters)
        {
            List<PlayerInfoInBackupJson> playersInfoBackuped = new List<PlayerInfoInBackupJson>();
            foreach (string playerId in playersOrder)
            {
                PersistentPlayerInfo<ClassicOnlinePlayer> playerInfo = playersInfos[playerId];
                PlayerInfoInBackupJson playerInfoInBackupJson = PlayerInfoBackupJson
                    .NewInstance(playerInfo.Id, playerInfo.ArgbHexaColor, playersHandLetters[playerInfo.Id].HandLettersStringQuestionMark)
                    .BuildPlayerInfoIn(playerInfo.Player.FirstName, playerInfo.Player.LastName, 0, 0, 0);
                playersInfoBackuped.Add(playerInfoInBackupJson);
            }

            return playersInfoBackuped;
        }

        /// <summary>
        /// Turns the id into a bot level, so ids that share a level share one file.
        /// </summary>
        private static void ResetGame(string botId)
        {
            ResetGame(OnlineBotHelper.GetBotLevel(botId));
        }

        /// <summary>
        /// Deletes the level's backup file under the lock; DeleteMatchBackup and a canceled EndGame
        /// come here too.
        /// </summary>
        public static void ResetGame(int botLevel)
        {
            lock (BackupDbLock)
            {
                string filePath = GetBotBackupDbFilePath(botLevel);
                FileTool.TryDeleteFile(filePath);
            }
        }

        /// <summary>
        /// Creates the local_match table and inserts one row built from the match settings, game
        /// settings and players, all in one transaction. Returns null on success or a message when
        /// the table already exists. Exceptions are not caught here.
        /// </summary>
        private static string CreateGame(string filePath, MatchSettingsBackupJson matchSettingsBackupJson, GameSettingsInBackupJson gameSettingsBackupJson, List<PlayerInfoInBackupJson> playersInfoInBackupJson)
        {
            SqliteConnection dbConnection = DatabaseTool.OpenDb(filePath, true, 30);
            SqliteTransaction transaction = dbConnection.BeginTransaction();

            if (!dbConnection.DoesTableExist("local_match"))
            {
                SqliteHelper.CreateTable<LocalMatchTable>(dbConnection);
            }
            else
            {
                return "La table local_match ne devrait pas exister.";
            }
            SqliteHelper.Insert(dbConnection, new LocalMatchTable(matchSettingsBackupJson, gameSettingsBackupJson, playersInfoInBackupJson));

            transaction.Commit();
            DatabaseTool.CloseReadOnlyDatabase(dbConnection);
            return null;
        }

        /// <summary>
        /// Replaces the stored match with localMatchTable: it creates the table when it is absent,
        /// otherwise deletes every row, then inserts, all in one transaction, so the file holds a
        /// single row afterwards. Any exception becomes a message with the exception text, and null
        /// means success.
        /// </summary>
        private static string SaveGame(string filePath, LocalMatchTable localMatchTable)
        {
            try
            {
                SqliteConnection dbConnection = DatabaseTool.OpenDb(filePath, true, 30);
                SqliteTransaction transaction = dbConnection.BeginTransaction();
                if (!dbConnection.DoesTableExist("local_match"))
                {
                    SqliteHelper.CreateTable<LocalMatchTable>(dbConnection);
                }
                else
                {
                    SqliteHelper.DeleteAll<LocalMatchTable>(dbConnection);
                }
                SqliteHelper.Insert(dbConnection, localMatchTable);
                transaction.Commit();
                DatabaseTool.CloseReadOnlyDatabase(dbConnection);
            }
            catch (Exception e)
            {
                return "Le match n'a pas pu être sauvegardé.\nErreur : " + e;
            }

            return null;
        }

        /// <summary>
        /// Reads the stored row. Returns null on success; a missing table is reported as an error
        /// with the out value left null.
        /// </summary>
        private static string LoadMatchTable(int botLevel, out LocalMatchTable localMatchTable)
        {
            // Does not check that the file exists; LoadMatch does that before calling here.
            string filePath = GetBotBackupDbFilePath(botLevel);
            localMatchTable = null;
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return "Le fichier de sauvegarde '" + filePath + "' n'existe pas.";
            }
            SqliteConnection dbConnection = DatabaseTool.OpenDb(filePath, false, 30);
            if (dbConnection.DoesTableExist("local_match"))
            {
                // A table that exists but has no rows gives its own message, separate from the
                // missing-table case.
                List<LocalMatchTable> localMatchTables = SqliteHelper.Table<LocalMatchTable>(dbConnection);
                if (!localMatchTables.Any())
                {
                    return "Le fichier de sauvegarde '" + filePath + "' ne devrait pas être vide.";
                }
                // Only the first row is read; SaveGame and CreateGame keep one row per file.
                localMatchTable = localMatchTables.First();
            }
            DatabaseTool.CloseReadOnlyDatabase(dbConnection);
            if (localMatchTable == null)
            {
                return "Le fichier de sauvegarde '" + filePath + "' ne contient pas de match.";
            }

            return null;
        }

        private static string GetBotBackupDbFilePath(string botId)
        {
            return GetBotBackupDbFilePath(OnlineBotHelper.GetBotLevel(botId));
        }

        /// <summary>
        /// Creates the folder if needed and returns null when that fails. Example: level 3 gives
        /// bot_backup/3_backup.db inside the backup folder.
        /// </summary>
        public static string GetBotBackupDbFilePath(int botLevel)
        {
            string directoryPath = GetBackupDbFolder;
            if (!FileTool.DoesFolderExist(directoryPath) && !FileTool.CreateDirectory(directoryPath))
            {
                return null;
            }
            return System.IO.Path.Combine(directoryPath, botLevel + "_backup.db");
        }

        /// <summary>
        /// Runs on the main thread; a null message means success and nothing happens. Otherwise the
        /// error is logged and handed to the room together with the action name of the step that
        /// failed.
        /// </summary>
        private static void OnPostExecute(ClassicServer server, string action, ClassicGameRoom gameRoom, string errorMessage)
        {
            if (errorMessage != null)
            {
                Logger.Log("LocalServerBackup error : " + errorMessage);
                gameRoom.HandleBackupProblem(server, action, errorMessage);
            }
        }

        /// <summary>
        /// Records a finished round; the write happens here on the caller's thread, and only the
        /// result is reported later on the main thread.
        /// </summary>
        public static void RecordRound(ClassicServer server, ClassicGameRoom gameRoom, DateTime? startDate, int playerIndex,
            int roundNum, HandLetters baseHandLetters, OnlineWord word, IEnumerable<int> lettersIndicesOnBoardYet,
            IEnumerable<char> switchedHandLetters, bool roundSkipped, int timeMs,
            HandLetters reliquateHandLetters, bool hasTimeExpired, bool additionalMinuteTriggered)
        {
            string errorMessage = RecordRound(gameRoom, startDate, playerIndex, roundNum, baseHandLetters, word,
                lettersIndicesOnBoardYet, switchedHandLetters, roundSkipped,  timeMs, reliquateHandLetters, hasTimeExpired, additionalMinuteTriggered);
            ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                OnPostExecute(server, "record_round", gameRoom, errorMessage);
            });
        }

        /// <summary>
        /// If the load fails, it returns before changing anything. Otherwise it stores the player's
        /// remaining hand and appends the round to the row in memory, and both changes reach disk
        /// together in the single SaveGame call.
        /// </summary>
        private static string RecordRound(ClassicGameRoom gameRoom, DateTime? startDate, int playerIndex, int roundNum, HandLetters baseHandLetters, OnlineWord word,
            IEnumerable<int> lettersIndicesOnBoardYet, IEnumerable<char> switchedLetters,
            bool roundSkipped, int timeMs, HandLetters reliquateHandLetters, bool hasTimeExpired, bool additionalMinuteTriggered)
        {
            lock (BackupDbLock)
            {
                // The level comes from the room's first bot id on every call, which points to the
                // same file StartGame created.
                int botLevel = OnlineBotHelper.GetBotLevel(gameRoom.BotPlayerIds.First());
                string loadErrorMessage = LoadMatchTable(botLevel, out LocalMatchTable localMatchTable);
                if (loadErrorMessage != null)
                {
                    return loadErrorMessage;
                }

                localMatchTable.SetHandLetters(playerIndex, reliquateHandLetters);
                localMatchTable.AddNewRound(roundNum, playerIndex, baseHandLetters, startDate, timeMs, roundSkipped, switchedLetters, word,
                    lettersIndicesOnBoardYet, hasTimeExpired, additionalMinuteTriggered);
                return SaveGame(GetBotBackupDbFilePath(botLevel), localMatchTable);
            }
        }

        /// <summary>
        /// Reports failures under the action name pioche.
        /// </summary>
        public static void NextRound(ClassicServer server, ClassicGameRoom gameRoom, int newRoundPlayerIndex, int playerIndex, HandLetters pickedLetters, List<char> lettersPull)
        {
            string errorMessage = NextRound(gameRoom, newRoundPlayerIndex, playerIndex, pickedLetters, lettersPull);
            ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                OnPostExecute(server, "pioche", gameRoom, errorMessage);
            });
        }

        /// <summary>
        /// Stores the index of the player for the new round, the letters drawn by playerIndex and
        /// the remaining bag, then rewrites the row.
        /// </summary>
        private static string NextRound(ClassicGameRoom gameRoom, int newRoundPlayerIndex, int playerIndex, HandLetters pickedLetters, List<char> lettersPull)
        {
            lock (BackupDbLock)
            {
                int botLevel = OnlineBotHelper.GetBotLevel(gameRoom.BotPlayerIds.First());
                string loadErrorMessage = LoadMatchTable(botLevel, out LocalMatchTable localMatchTable);
                if (loadErrorMessage != null)
                {
                    return loadErrorMessage;
                }

                localMatchTable.NextRound(newRoundPlayerIndex, playerIndex, pickedLetters, lettersPull);
                return SaveGame(GetBotBackupDbFilePath(botLevel), localMatchTable);
            }
        }

        /// <summary>
        /// Records that an additional minute was granted, with the same load, change and save steps
        /// as the other updates.
        /// </summary>
        public static void AdditionalMinute(ClassicServer server, ClassicGameRoom gameRoom)
        {
            string errorMessage = AdditionalMinute(gameRoom);
            ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                OnPostExecute(server, "minute_additionnelle", gameRoom, errorMessage);
            });
        }
        
        private static string AdditionalMinute(ClassicGameRoom gameRoom)
        {
            lock (BackupDbLock)
            {
                int botLevel = OnlineBotHelper.GetBotLevel(gameRoom.BotPlayerIds.First());
                string loadErrorMessage = LoadMatchTable(botLevel, out LocalMatchTable localMatchTable);
                if (loadErrorMessage != null)
                {
                    return loadErrorMessage;
                }

                localMatchTable.AdditionalMinute();
                return SaveGame(GetBotBackupDbFilePath(botLevel), localMatchTable);
            }
        }

        /// <summary>
        /// Reports failures under the action name finir_match.
        /// </summary>
        public static void EndGame(ClassicServer server, ClassicGameRoom gameRoom, bool isCanceled)
        {
            string errorMessage = EndGame(gameRoom, isCanceled);
            ThreadTool.RunOnMainThreadAsynchronously(() =>
            {
                OnPostExecute(server, "finir_match", gameRoom, errorMessage);
            });
        }

        /// <summary>
        /// A canceled match deletes its file and returns null, so nothing remains to resume.
        /// Otherwise the row is marked ended and saved, and a failed load returns its message with
        /// no write.
        /// </summary>
        private static string EndGame(ClassicGameRoom gameRoom, bool isCanceled)
        {
            lock (BackupDbLock)
            {
                int botLevel = OnlineBotHelper.GetBotLevel(gameRoom.BotPlayerIds.First());
                string errorMessage = null;
                if (isCanceled)
                {
                    ResetGame(botLevel);
                }
                else
                {
                    string loadErrorMessage = LoadMatchTable(botLevel, out LocalMatchTable localMatchTable);
                    if (loadErrorMessage != null)
                    {
                        return loadErrorMessage;
                    }

                    localMatchTable.EndGame();
                    errorMessage = SaveGame(GetBotBackupDbFilePath(botLevel), localMatchTable);
                }

                return errorMessage;
            }
        }

        public static void PlayerReconnected(IServer server, ClassicGameRoom gameRoom, int playerIndex)
        {
            return;
        }

        public static void ContinueMatch(IServer server, ClassicGameRoom gameRoom)
        {
            return;
        }

        public static void Forfeit(ClassicServer server, ClassicGameRoom gameRoom, int playerIndex, List<char> gameLettersPull)
        {
            return;
        }

        /// <summary>
        /// Pair.first holds an error message and Pair.second the match; on any error the backup is
        /// deleted, so a missing or unreadable file is not offered again. The pair is returned in
        /// both cases.
        /// </summary>
        public static Pair<string, IRetrievedBaseClassicMatchInfo> TryLoadMatch(int botLevel)
        {
            Pair<string, IRetrievedBaseClassicMatchInfo> retrievedMatchResponse = LoadMatch(botLevel);
            if (retrievedMatchResponse.first != null)
            {
                DeleteMatchBackup(botLevel);
            }
            return retrievedMatchResponse;
        }

        /// <summary>
        /// Same as ResetGame: deletes the level's file.
        /// </summary>
        public static void DeleteMatchBackup(string botId)
        {
            DeleteMatchBackup(OnlineBotHelper.GetBotLevel(botId));
        }

        public static void DeleteMatchBackup(int botLevel)
        {
            ResetGame(botLevel);
        }

        /// <summary>
        /// Rebuilds the match info from the stored row under the lock. Conversion steps run inside
        /// try, so a bad date, state or player entry is returned as a message, not thrown.
        /// </summary>
        private static Pair<string, IRetrievedBaseClassicMatchInfo> LoadMatch(int botLevel)
        {
            lock (BackupDbLock)
            {
                string filePath = GetBotBackupDbFilePath(botLevel);
                // An absent file gets its own message, and no database is opened for it.
                if (!FileTool.DoesFileExist(filePath))
                {
                    return new Pair<string, IRetrievedBaseClassicMatchInfo>("Le fichier de sauvegarde du match contre ce robot n'existe pas.", null);
                }
                string loadErrorMessage = LoadMatchTable(botLevel, out LocalMatchTable localMatchTable);
                if (loadErrorMessage != null)
                {
                    return new Pair<string, IRetrievedBaseClassicMatchInfo>(loadErrorMessage, null);
                }

                try
                {
                    // Dates are stored as text in the yyyy-MM-dd HH:mm:ss format; EndDate is null
                    // until the match has an end date.
                    DateTime startDate = DateTools.ConvertToDateTime(localMatchTable.StartDate, "yyyy-MM-dd HH:mm:ss");
                    DateTime? endDate = localMatchTable.EndDate != null ? (DateTime?)DateTools.ConvertToDateTime(localMatchTable.EndDate, "yyyy-MM-dd HH:mm:ss") : null;
                    // A match saved while in progress is offered as adjourned so it can be
                    // resumed.
                    MatchState matchState = (MatchState)localMatchTable.State;
                    if (matchState == MatchState.IN_PROGRESS)
                    {
                        matchState = MatchState.ADJOURNED;
                    }
                    // Only a match that is neither ended nor canceled keeps its game context; for
                    // example, an ENDED match gets null here.
                    GameContextBackupJson gameContextBackupJson =
                        matchState != MatchState.ENDED && matchState != MatchState.CANCELED
                            ? localMatchTable.GameContext
                            : null;
                    List<PlayerInfoInBackupJson> playerInfos = localMatchTable.PlayersInfosIn;
                    MatchSettingsBackupJson matchSettings = localMatchTable.MatchSettings;
                    GameWithRoundSettingsBackupJson gameSettings = localMatchTable.GameSettingsWithRounds;

                    // PlayerState throws ArgumentOutOfRangeException for a stored state outside
                    // its four mapped values; inside this try that becomes the invalid-match
                    // message.
                    foreach (PlayerInfoInBackupJson playerInfo in playerInfos)
                    {
                        if (playerInfo.PlayerState == PlayerGameState.NOT_STARTED_GAME)
                        {
                            playerInfo.PlayerStateInt = (int)PlayerGameState.STARTED_GAME;
                        }
                    }

                    // The stored cumuls list is passed through unchanged along with the players,
                    // settings and rounds.
                    IRetrievedBaseClassicMatchInfo retrievedClassicMatchInfo = new RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson>(
                        startDate, endDate, matchState, 0, 0, null,
                        gameContextBackupJson, playerInfos, matchSettings, gameSettings, localMatchTable.CumulsList);
                    return new Pair<string, IRetrievedBaseClassicMatchInfo>(null, retrievedClassicMatchInfo);
                }
                catch (Exception e)
                {
                    return new Pair<string, IRetrievedBaseClassicMatchInfo>(
                        "Le match sauvegardé n'est pas valide.\n\nErreur : " + e,
                        null);
                }
            }
        }

        /// <summary>
        /// Returns the stored spent time, or -1 when no row could be read; nothing is written.
        /// </summary>
        public static int GetSpentRoundTime(string botId)
        {
            lock (BackupDbLock)
            {
                string loadErrorMessage = LoadMatchTable(OnlineBotHelper.GetBotLevel(botId), out LocalMatchTable localMatchTable);
                return loadErrorMessage == null ? localMatchTable.SpentTime : -1;
            }
        }

        /// <summary>
        /// Unlike the room callbacks, it returns the message to the caller and posts nothing to the
        /// main thread. A null roundSpentTimeMs is stored as -1.
        /// </summary>
        public static string UpdateLiveTime(string botId, int? roundSpentTimeMs)
        {
            lock (BackupDbLock)
            {
                int botLevel = OnlineBotHelper.GetBotLevel(botId);
                string loadErrorMessage = LoadMatchTable(botLevel, out LocalMatchTable localMatchTable);
                if (loadErrorMessage != null)
                {
                    return loadErrorMessage;
                }
                localMatchTable.UpdateRemainingRoundTime(roundSpentTimeMs ?? -1);
                return SaveGame(GetBotBackupDbFilePath(botLevel), localMatchTable);
            }
        }
    }

    /// <summary>
    /// Base for a player entry stored in the row, holding a color string and the hand letters; the
    /// JsonConverter attribute names PlayerInfoBackupJsonConverter for its JSON handling.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(PlayerInfoBackupJsonConverter))]
    public abstract class PlayerInfoBackupJson
    {
        [JsonConstructor]
        public PlayerInfoBackupJson(string argbHexaColor, string handLetters)
        {
            ArgbHexaColor = argbHexaColor;
            HandLetters = handLetters;
        }
        
        [JsonProperty("couleur")]
        public string ArgbHexaColor { get; set; }

        [JsonProperty("chevalet")]
        public string HandLetters { get; set; }

        /// <summary>
        /// Null when no color string is stored; otherwise the result of Colors.TryParseArgbColor.
        /// </summary>
        [JsonIgnore]
        public UnityEngine.Color? Color
        {
            get {
            	if (ArgbHexaColor == null)
				{
					return null;
				}
				return Colors.TryParseArgbColor(ArgbHexaColor);
            }
        }

        /// <summary>
        /// Adds names, state, team and forfeit round to this entry to produce the form stored in
        /// the row.
        /// </summary>
        public abstract PlayerInfoInBackupJson BuildPlayerInfoIn(string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum);

        /// <summary>
        /// The order of the checks matters: a bot id is tested first, then licencie, and any other
        /// id becomes not-licencie. Each subtype stores the id under a different key: bot, licence
        /// or login.
        /// </summary>
        public static PlayerInfoBackupJson NewInstance(string playerId, string argbColor, string handLetters)
        {
            if (OnlineBotHelper.IsBot(playerId))
            {
                return new BotPlayerInfoBackupJson(playerId, argbColor, handLetters);
            }
            if (OnlinePlayer.IsPlayerLicencie(playerId))
            {
                return new LicenciePlayerInfoBackupJson(playerId, argbColor, handLetters);
            }
            return new NotLicenciePlayerInfoBackupJson(playerId, argbColor, handLetters);
        }
    }

    /// <summary>
    /// Stores the id under the licence key and turns into LicenciePlayerInfoInBackupJson.
    /// </summary>
    [Serializable]
    public class LicenciePlayerInfoBackupJson : PlayerInfoBackupJson
    {
        [JsonConstructor]
        public LicenciePlayerInfoBackupJson(string playerId, string argbHexaColor, string handLetters) : base(
            argbHexaColor, handLetters)
        {
            PlayerId = playerId;
        }

        [JsonProperty("licence")]
        public string PlayerId { get; set; }

        /// <summary>
        /// Copies the id, color and hand letters and adds the given name, state, team and forfeit
        /// values.
        /// </summary>
        public override PlayerInfoInBackupJson BuildPlayerInfoIn(string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum)
        {
            return new LicenciePlayerInfoInBackupJson(PlayerId, ArgbHexaColor, HandLetters, firstName, lastName, playerStateInt, teamId, forfeitRoundNum);
        }
    }

    /// <summary>
    /// Stores the id under the login key and turns into NotLicenciePlayerInfoInBackupJson with the
    /// same copied fields.
    /// </summary>
    [Serializable]
    public class NotLicenciePlayerInfoBackupJson : PlayerInfoBackupJson
    {
        [JsonConstructor]
        public NotLicenciePlayerInfoBackupJson(string playerId, string argbHexaColor, string handLetters) : base(
            argbHexaColor, handLetters)
        {
            PlayerId = playerId;
        }

        [JsonProperty("login")]
        public string PlayerId { get; set; }
        
        public override PlayerInfoInBackupJson BuildPlayerInfoIn(string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum)
        {
            return new NotLicenciePlayerInfoInBackupJson(PlayerId, ArgbHexaColor, HandLetters, firstName, lastName, playerStateInt, teamId, forfeitRoundNum);
        }
    }

    /// <summary>
    /// Stores the id under the bot key and turns into BotPlayerInfoInBackupJson with the same
    /// copied fields.
    /// </summary>
    [Serializable]
    public class BotPlayerInfoBackupJson : PlayerInfoBackupJson
    {
        [JsonConstructor]
        public BotPlayerInfoBackupJson(string botId, string argbHexaColor, string handLetters) : base(
            argbHexaColor, handLetters)
        {
            BotId = botId;
        }

        [JsonProperty("bot")]
        public string BotId { get; set; }
        
        public override PlayerInfoInBackupJson BuildPlayerInfoIn(string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum)
        {
            return new BotPlayerInfoInBackupJson(BotId, ArgbHexaColor, HandLetters, firstName, lastName, playerStateInt, teamId, forfeitRoundNum);
        }
    }

    /// <summary>
    /// Player entry as kept in the row, with names, state, team and forfeit round added to the base
    /// fields. It already is the built form, so the shown subtypes do not build a new entry from
    /// it.
    /// </summary>
    public abstract class PlayerInfoInBackupJson : PlayerInfoBackupJson
    {
        /// <summary>
        /// Converts each element of the token in order; an empty array gives an empty list.
        /// </summary>
        public static List<PlayerInfoInBackupJson> ReadList(JToken playersJson)
        {
            List<PlayerInfoInBackupJson> playersInfo = new List<PlayerInfoInBackupJson>();
            foreach (JToken playerJson in playersJson)
            {
                PlayerInfoInBackupJson playerInfo = playerJson.ToObject<PlayerInfoInBackupJson>();
                playersInfo.Add(playerInfo);
            }

            return playersInfo;
        }

        public PlayerInfoInBackupJson(string argbHexaColor, string handLetters, string firstName, string lastName,
            int playerStateInt, int teamId, int forfeitRoundNum) : base(argbHexaColor, handLetters)
        {
            FirstName = firstName;
            LastName = lastName;
            PlayerStateInt = playerStateInt;
            TeamId = teamId;
            ForfeitRoundNum = forfeitRoundNum;
        }

        [JsonProperty("prenom")]
        public string FirstName { get; set; }

        [JsonProperty("nom")]
        public string LastName { get; set; }

        [JsonProperty("abandon_coup")]
        public int ForfeitRoundNum { get; set; }

        [JsonProperty("id_equipe")]
        public int TeamId { get; set; }

        [JsonProperty("etat")]
        public int PlayerStateInt { get; set; }
        
        /// <summary>
        /// Passes true for the first flag when the entry is a bot or the local_player id, and the
        /// negation of IsLicencie for the second.
        /// </summary>
        [JsonIgnore]
        public string TruncatedName
        {
            get
            {
                return OnlinePlayer.GetTruncatedName(FirstName, LastName, IsBot || IsUnidentifiedPlayer, !IsLicencie);
            }
        }

        [JsonIgnore]
        public virtual bool IsBot
        {
            get { return false; }
        }

        /// <summary>
        /// False by default; LicenciePlayerInfoInBackupJson overrides it to return true.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsLicencie
        {
            get { return false; }
        }
        
        /// <summary>
        /// True only when Id equals local_player exactly, with case counted.
        /// </summary>
        [JsonIgnore]
        private bool IsUnidentifiedPlayer
        {
            get
            {
                return "local_player".Equals(Id);
            }
        }

        /// <summary>
        /// Each subtype returns the id it stores under its own key.
        /// </summary>
        [JsonIgnore]
        public abstract string Id { get; }

        /// <summary>
        /// Reads the stored int as PlayerGameStateIn and maps it: PLAYING becomes STARTED_GAME,
        /// DISCONNECTED becomes LEFT_ROOM, and ENDED_GAME and FORFEIT keep their names. Any other
        /// value throws.
        /// </summary>
        public PlayerGameState PlayerState
        {
            get
            {
                switch ((PlayerGameStateIn)PlayerStateInt)
                {
                    case PlayerGameStateIn.PLAYING:
                        return PlayerGameState.STARTED_GAME;
                    case PlayerGameStateIn.DISCONNECTED:
                        return PlayerGameState.LEFT_ROOM;
                    case PlayerGameStateIn.ENDED_GAME:
                        return PlayerGameState.ENDED_GAME;
                    case PlayerGameStateIn.FORFEIT:
                        return PlayerGameState.FORFEIT;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }

    /// <summary>
    /// Entry for a licencie player: the id is kept under licence, Id returns it, and IsLicencie is
    /// true.
    /// </summary>
    [Serializable]
    public class LicenciePlayerInfoInBackupJson : PlayerInfoInBackupJson
    {
        public LicenciePlayerInfoInBackupJson(string playerId, string argbHexaColor, string handLetters, string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum) : base(argbHexaColor, handLetters, firstName, lastName, playerStateInt, teamId, forfeitRoundNum)
        {
            PlayerId = playerId;
        }

        [JsonProperty("licence")]
        public string PlayerId { get; set; }

        public override bool IsLicencie
        {
            get { return true; }
        }

        public override string Id
        {
            get
            {
                return PlayerId;
            }
        }

        /// <summary>
        /// Entries of this type are already in their built form, so this path asserts and returns
        /// null.
        /// </summary>
        public override PlayerInfoInBackupJson BuildPlayerInfoIn(string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum)
        {
            AssertTool.ShouldNotBeCalled();
            return null;
        }
    }

    /// <summary>
    /// Entry for a player who is not licencie: the id is kept under login, and IsLicencie stays
    /// false.
    /// </summary>
    [Serializable]
    public class NotLicenciePlayerInfoInBackupJson : PlayerInfoInBackupJson
    {
        public NotLicenciePlayerInfoInBackupJson(string playerId, string argbHexaColor, string handLetters, string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum) : base(argbHexaColor, handLetters, firstName, lastName, playerStateInt, teamId, forfeitRoundNum)
        {
            PlayerId = playerId;
        }

        [JsonProperty("login")]
        public string PlayerId { get; set; }

        public override string Id
        {
            get
            {
                return PlayerId;
            }
        }
        
        /// <summary>
        /// Same as the licencie form: this path asserts and returns null.
        /// </summary>
        public override PlayerInfoInBackupJson BuildPlayerInfoIn(string firstName, string lastName, int playerStateInt, int teamId, int forfeitRoundNum)
        {
            AssertTool.ShouldNotBeCalled();
            return null;
        }
    }
}
