/*
 * Game server for the classic word game. It sends each incoming client message to the live or
 * delayed (DG) game room that the message names. Actions on a loaded delayed room run one at a
 * time under that room's player list, and are refused once the room records a backup failure.
 * Around this dispatch it drives the delayed-game life cycle through the ServerBackup tasks
 * (retrieval, creation, invitations, forfeits, reminders), which call back into the public methods
 * here with results or errors. It keeps an in-memory Elo cache that feeds player objects and a
 * ranking sorted only when needed, and stores notification tokens and last-connection times in
 * SQLite files under the server data folder. Init starts daily jobs for ranks, chat cleanup,
 * connected-user counts and the licensee database, and a maintenance change first adjourns live
 * rooms before the new state is applied.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ServerBackup;
using Game;
using Managers.UiManager;
using Modal;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Platforms;
using Tools;
using Utils;
using Logger = Utils.Logger;
using Random = UnityEngine.Random;

namespace ClientServer
{
    /// <summary>
    /// Specializes the generic base server with the classic room, settings, payload and player
    /// types. The Elo cache, the sorted ranking, connection prefetches and timing trackers live
    /// here, while rooms, connections and message sending come from the base.
    /// </summary>
    public class ClassicServer : BaseServer<IClassicBaseGameRoom, ClassicBaseSettings, BestWordPayload,
        CreateClassicRoomPayload, ClassicBaseSettingsPayload, GameSettingsPayload, ClassicOnlinePlayer>
    {
        /// <summary>
        /// Seconds a notification prefetch stays available to a join request before
        /// RemoveNotificationDgMatchPrefetchAfterLifetime discards it. A JOIN_BACKUP_DG_GAME that
        /// arrives later starts a fresh retrieval instead of reusing it.
        /// </summary>
        private const int NOTIFICATION_DG_MATCH_PREFETCH_LIFETIME_SECONDS = 15;
        /// <summary>
        /// Returned by MatchRetrieved as the error text while IsPreparingRennetoMaintenance is set,
        /// so no live match is restored while rooms are being adjourned. It is internal, so other
        /// code in the assembly can show the same text.
        /// </summary>
        internal const string RennetoMaintenancePreparationMessage = "La maintenance du serveur RenneTo va commencer. Veuillez réessayer plus tard.";
        /// <summary>
        /// Timing trackers for DG match joins, keyed by GetDgMatchRetrievalPerformanceKey.
        /// BeginDgMatchRetrievalPerformance adds one, the Mark calls look it up and
        /// CompleteDgMatchRetrievalPerformance removes it, so each player and match has at most one
        /// live tracker.
        /// </summary>
        private ConcurrentDictionary<string, DgMatchRetrievalPerformance> DgMatchRetrievalPerformances { get; } = new();

        /// <summary>
        /// Holds the match id, a short operation id and a stopwatch started at construction for one
        /// join request; callers pass step names to Mark along the join path.
        /// </summary>
        private sealed class DgMatchRetrievalPerformance
        {
            private readonly int matchId;
            /// <summary>
            /// The "N" format gives 32 hex digits without hyphens; the first 8 serve as a short id.
            /// </summary>
            private readonly string operationId = Guid.NewGuid().ToString("N")[..8];
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public DgMatchRetrievalPerformance(int matchId)
            {
                this.matchId = matchId;
            }

            public void Mark(string step)
            {
            }
        }

        /// <summary>
        /// Pairs a match retrieval started at connection time with its own timing data, so a later
        /// join request for the same player and match can reuse the running task instead of
        /// fetching again.
        /// </summary>
        private sealed class NotificationDgMatchPrefetch
        {
            private readonly int matchId;
            private readonly string operationId = Guid.NewGuid().ToString("N")[..8];
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();

            public NotificationDgMatchPrefetch(int matchId)
            {
                this.matchId = matchId;
            }

            /// <summary>
            /// Set right after construction in StartNotificationDgMatchPrefetch. The task yields a
            /// pair whose second item is the retrieved match, and TakeNotificationDgMatchPrefetch
            /// hands it to RetrieveBackupDgGame.
            /// </summary>
            public Task<Utils.Pair<string, IRetrievedBaseClassicMatchInfo>> RetrievalTask { get; set; }

            public void Mark(string step)
            {
            }
        }

        /// <summary>
        /// Message the base uses when room creation fails because every room is in use.
        /// </summary>
        protected override string RoomCreationFailureMessage => "Impossible de créer un match car tous les matchs sont actuellement utilisés.";

        /// <summary>
        /// Static, so every ClassicServer in the process shares one id: "server" followed by an
        /// 8-digit number from 10000000 up to 99999998, because Next excludes its upper bound.
        /// </summary>
        private static readonly string ServerId = "server" + new System.Random().Next(10000000, 99999999);

        public ClassicServer(CommonUiManager onlineUiManager, int port, bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance,
            bool isLocal = false, bool isWhitelistEnabled = false) : base(onlineUiManager, port, new ClassicPayloadHelper(),
            isLocal, isMatchEnabled, isRankedMatchEnabled, isRennetoServerInMaintenance, isWhitelistEnabled)
        {
            // The rank cache starts empty; in this file only RanksRetrieved fills it, first during
            // InitAndScheduleRanksCacheUpdate at Init.
            PlayersRankCache = new ConcurrentDictionary<string, int>();
            SortedPlayersRanking = new List<PlayerRank>();
            ConnectedPlayersOfTheDay = new HashSet<string>();
        }

        public override string Id => ServerId;

        /// <summary>
        /// Player id to Elo. Written only in RanksRetrieved and read by GetPlayerElo and
        /// SortRanking, each under a lock on the dictionary itself, so the remove-then-add update
        /// in RanksRetrieved is never seen half done.
        /// </summary>
        private ConcurrentDictionary<string, int> PlayersRankCache { get; }
        /// <summary>
        /// Output of SortRanking: players by descending Elo, with a shared rank for ties. It is
        /// locked on itself while SortRanking rebuilds it or SendRanking reads it.
        /// </summary>
        private List<PlayerRank> SortedPlayersRanking { get; }
        /// <summary>
        /// Cleared by RanksRetrieved whenever the cache changes and set by SortRanking, so
        /// TrySortAndSendRanking sorts again only after new ranks arrive.
        /// </summary>
        private bool SortedPlayersRankingUpToDate { get; set; }
        /// <summary>
        /// Returns a fresh copy on each access, so callers may remove names from it without
        /// touching the static list.
        /// </summary>
        protected override List<string> GetBaseRoomNames => new(ClassicBaseRoomNames);

        /// <summary>
        /// City names given to the base as live room names. CreateRetrievedBackupGame switches to
        /// PickRandomUnusedRoomName when a restored room's name is already taken.
        /// </summary>
        private static readonly List<string> ClassicBaseRoomNames = new()
        {
            "Paris", "Marseille", "Lyon", "Lille", "Toulouse", "Nantes", "Montpellier", "Strasbourg", "Nancy", "Metz", "Grenoble", "Annecy", "Mulhouse", "Clermont-Ferrand", "Angers", "Aix-en-Provence", "Nice",
            "Bordeaux", "Rennes", "Brest", "Reims", "Saint-Etienne", "Le Havre", "Toulon", "Nîmes", "Aix-les-Bains", "Vichy", "Cannes", "Biarritz", "La Rochelle", "Villeurbanne", "Cayenne", "Bastia",
            "Fort-de-France", "Pointe-à-Pitre", "Nouméa", "Saint-Denis", "Bruxelles", "Liège", "Namur", "Mons", "Charleroi", "Louvain", "Tournai", "Wavre", "Lausanne", "Genève", "Neuchâtel", "Bulle",
            "Martigny", "Montreux", "Fribourg", "Berne", "Montréal", "Québec", "Laval", "Saint-Hyacinthe", "Trois-Rivières", "Mont-Tremblant", "Alger", "Luanda", "Cotonou", "Ouagadougou", "Bobo-Dioulasso", "Douala",
            "Bangui", "Brazzaville", "Kinshasa", "Abidjan", "Libreville", "Conakry", "Antananarivo", "Bamako", "Yaoundé", "Marrakech", "Casablanca",
            "Nouakchott", "Niamey", "Dakar", "N'Djamena", "Lomé", "Tunis", "Beyrouth", "Bucarest", "Athènes", "Luxembourg", "Liverpool"
        };

        /// <summary>
        /// Connection-time match retrievals keyed by player and match. An entry leaves either when
        /// a join consumes it or when its lifetime ends.
        /// </summary>
        private ConcurrentDictionary<string, NotificationDgMatchPrefetch> NotificationDgMatchPrefetches { get; } = new();
        /// <summary>
        /// Distinct player ids seen since the last daily log. NewPlayerConnected adds to it, and
        /// the job in ScheduleConnectedUsersLog writes the count and then clears it.
        /// </summary>
        private HashSet<string> ConnectedPlayersOfTheDay { get; set; }
        /// <summary>
        /// Serializes every read and write of notification_tokens.db in this class.
        /// </summary>
        private object NotificationTokenLock { get; } = new();

        /// <summary>
        /// Finds the delayed-game room a message targets, or returns null. A payload with a known
        /// room id decides alone: if that room is a live room the result is null and the match-id
        /// lookup is not tried. Only MAKE_OPPONENT_ABANDON_DG falls back to searching loaded
        /// delayed rooms by match id, since its payload names a match rather than a room.
        /// </summary>
        private IClassicBaseGameRoom GetMessageDgRoom(Message message)
        {
            if (message.Payload is GameRoomIdPayload { GameRoomId: not null } gameRoomIdPayload
                && GameRooms.TryGetValue(gameRoomIdPayload.GameRoomId, out IClassicBaseGameRoom gameRoom))
            {
                return gameRoom.IsDelayedGame ? gameRoom : null;
            }

            if (message.MessageType == MessageType.MAKE_OPPONENT_ABANDON_DG
                && message.Payload is MatchIdPayload matchPayload)
            {
                // The first match wins. Null means the match is not loaded, and
                // MakePlayerAbandonDg then handles the abandon through the backup path.
                return GameRooms.Values.FirstOrDefault(candidate =>
                    candidate.IsDelayedGame && candidate.MatchId == matchPayload.MatchId);
            }

            return null;
        }

        /// <summary>
        /// Returns true, after telling the sender the match is suspended, when the message targets
        /// a delayed room whose backup has failed. LEAVE_GAME_ROOM is exempt so a player can still
        /// get out of a suspended room.
        /// </summary>
        private bool RejectFailedDgRoomMessage(Message message)
        {
            IClassicBaseGameRoom gameRoom = GetMessageDgRoom(message);
            if (message.MessageType != MessageType.LEAVE_GAME_ROOM && gameRoom is { IsDelayedGame: true, BackupFailure: not null })
            {
                HandleDgBackupProblem("match suspendu", gameRoom.BackupFailure, message.SenderId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every incoming message goes through DispatchDgRoomAction before the type switch, so
        /// delayed-room actions are serialized and checked for backup failure.
        /// </summary>
        protected override void MessageReceived(Socket srcSocket, Message message)
        {
            DispatchDgRoomAction(message, () => HandleMessageReceived(srcSocket, message));
        }

        /// <summary>
        /// Runs the action directly when the message targets no loaded delayed room, or is a leave
        /// or join request. Otherwise it runs the action while holding a lock on the room's Players
        /// collection, so two actions on the same delayed room never interleave. The backup-failure
        /// check runs inside the lock, so a failure recorded by an earlier action is seen before
        /// the next action runs.
        /// </summary>
        private void DispatchDgRoomAction(Message message, Action action)
        {
            IClassicBaseGameRoom gameRoom = GetMessageDgRoom(message);
            if (gameRoom is null
                    || message.MessageType == MessageType.LEAVE_GAME_ROOM
                    || message.MessageType == MessageType.TRY_JOIN_ROOM)
            {
                action();
                return;
            }

            lock (gameRoom.Players)
            {
                if (!RejectFailedDgRoomMessage(message)) action();
            }
        }

        /// <summary>
        /// Each message type has two cases. The first, guarded by a payload type pattern, does the
        /// work; the second, reached only when the payload has another type, throws. C# tests case
        /// labels in order, so the guarded case must stay first. Room-bound cases also throw when
        /// the room id is unknown, and those exceptions propagate out of MessageReceived.
        /// </summary>
        private void HandleMessageReceived(Socket srcSocket, Message message)
        {
            switch (message.MessageType)
            {
                case MessageType.DG_TCHAT_READ_SYNC
                    when message.Payload is DgTchatReadSyncPayload request:
                    SyncTchatReads(srcSocket, message.SenderId, request);

                    break;
                // Unlike the other types, a read-sync message with the wrong payload is dropped
                // silently instead of throwing.
                case MessageType.DG_TCHAT_READ_SYNC:
                    break;
                case MessageType.STARTING_PLAYER_ID when message.Payload is ClassicChooseStartingPlayerPayload startingPlayerIdPayload:
                {
                    string gameRoomId = startingPlayerIdPayload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.TryUpdateStartingPlayer(this, message.SenderId, startingPlayerIdPayload.StartingPlayerId);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.STARTING_PLAYER_ID:
                    throw new Exception("Bad ClassicChooseStartingPlayerPayload");
                case MessageType.DG_SETTINGS when message.Payload is ClassicDgSettingsPayload payload:
                    SettingsMessageReceived(message.SenderId, payload);
                    break;
                case MessageType.DG_SETTINGS:
                    throw new Exception("Bad ClassicDgSettingsPayload");
                case MessageType.JOIN_BACKUP_GAME when message.Payload is MatchIdPayload joinBackupGamePayload:
                {
                    // A live match already restored in a room is joined directly instead of being
                    // fetched again from backup.
                    IClassicBaseGameRoom backupGameRoom = GameRooms.Values.FirstOrDefault(gameRoom => gameRoom.MatchId.Equals(joinBackupGamePayload.MatchId));
                    if (backupGameRoom != null)
                    {
                        TryJoinRoom(message.SenderId, backupGameRoom.RoomId);
                        // Returning here ends the handler just as break would, since nothing
                        // follows the switch.
                        return;
                    }

                    RetrieveBackupGame(message.SenderId, joinBackupGamePayload.MatchId);
                    break;
                }
                case MessageType.JOIN_BACKUP_GAME:
                    throw new Exception("Bad MatchIdPayload");
                case MessageType.JOIN_BACKUP_DG_GAME when message.Payload is MatchIdPayload joinDelayedGamePayload:
                    // The timing tracker is created before the join starts, so every later Mark
                    // for this player and match finds it.
                    BeginDgMatchRetrievalPerformance(message.SenderId, joinDelayedGamePayload.MatchId);
                    JoinDgRoom(message.SenderId, joinDelayedGamePayload.MatchId);
                    break;
                case MessageType.JOIN_BACKUP_DG_GAME:
                    throw new Exception("Bad MatchIdPayload");
                case MessageType.PLAYER_READY_TO_START_GAME when message.Payload is ReadyToStartGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.SetPlayerReadyToStartGame(this, message.SenderId, payload.HandLetters);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.PLAYER_READY_TO_START_GAME:
                    throw new Exception("Bad ReadyToStartGamePayload");
                case MessageType.VALIDATE_WORD when message.Payload is ValidateClassicWordPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.WordValidated(this, message.SenderId, payload.RoundNum, payload.Word,
                            payload.LettersOnBoardYetIndices, payload.TimeMs, payload.InvalidWords);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.VALIDATE_WORD:
                    throw new Exception("Bad ValidateClassicWordPayload");
                case MessageType.SKIP_ROUND when message.Payload is ClassicRoundSkippedPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.RoundSkipped(this, message.SenderId, payload.RoundNum, payload.TimeMs, stopPlaying: false, payload.SwitchingToSpectate);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.SKIP_ROUND:
                    throw new Exception("Bad ClassicRoundSkippedPayload");
                case MessageType.SWITCH_LETTERS when message.Payload is ClassicSwitchLettersPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.SwitchLetters(this, message.SenderId, payload.RoundNum, payload.LettersToSwitch, payload.TimeMs);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.SWITCH_LETTERS:
                    throw new Exception("Bad ClassicSwitchLettersPayload");
                case MessageType.READY_FOR_NEXT_ROUND when message.Payload is ClassicReadyForNextRoundPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.ReadyForNextRound(this, message.SenderId, payload.RoundNum, payload.HandLetters);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.READY_FOR_NEXT_ROUND:
                    throw new Exception("Bad ClassicReadyForNextRoundPayload");
                case MessageType.DRAWN_LETTERS when message.Payload is ClassicDrawnLettersPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        // The letters are recorded for payload.PlayerId, which need not be the
                        // sender.
                        gameRoom.PlayerLettersDrawn(this, payload.PlayerId, payload.RoundNum, payload.HandLetters);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.DRAWN_LETTERS:
                    throw new Exception("Bad ClassicDrawLettersPayload");
                case MessageType.CONTEST_RESULT when message.Payload is ClassicContestResultPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.HandleContestResult(this, message.SenderId, payload.RoundNum, payload.Contested);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain GameRoomId");
                    }

                    break;
                }
                case MessageType.CONTEST_RESULT:
                    throw new Exception("Bad ClassicContestResultPayload");
                case MessageType.ADD_ADDITIONAL_MINUTE when message.Payload is RoundNumPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.AddAdditionalMinute(this, message.SenderId, payload.RoundNum);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.ADD_ADDITIONAL_MINUTE:
                    throw new Exception("Bad RoundNumPayload");
                case MessageType.TIME_EXPIRED when message.Payload is RoundNumPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.TimeExpired(this, message.SenderId, payload.RoundNum);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.TIME_EXPIRED:
                    throw new Exception("Bad RoundNumPayload");
                case MessageType.MODIFY_PLAYER_TIME when message.Payload is ModifyPlayerTimePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        // The time change likewise targets payload.PlayerId rather than the
                        // sender.
                        gameRoom.TryModifyTime(this, payload.PlayerId, payload.Seconds);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.MODIFY_PLAYER_TIME:
                    throw new Exception("Bad ModifyPlayerTimePayload");
                case MessageType.TRY_ABANDON when message.Payload is TryAbandonGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        // The flag is true when the sender names another player and false when
                        // players abandon for themselves.
                        bool tryForfeitOpponentAbandon = !message.SenderId.Equals(payload.PlayerId);
                        gameRoom.TryAbandonGame(this, payload.PlayerId, payload.RoundNum, payload.TimeMs, tryForfeitOpponentAbandon);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.TRY_ABANDON:
                    throw new Exception("Bad TryAbandonGamePayload");
                case MessageType.CANCEL_PREVIOUS_ROUND when message.Payload is RoundNumPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.TryCancelPreviousRound(this, message.SenderId, payload.RoundNum);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.CANCEL_PREVIOUS_ROUND:
                    throw new Exception("Bad RoundNumPayload");
                case MessageType.ASK_START_NEW_GAME when message.Payload is AskCancelAdjournOrNewGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.AskStartNewGame(this, message.SenderId, payload);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain game room ID");
                    }

                    break;
                }
                case MessageType.ASK_START_NEW_GAME:
                    throw new Exception("Bad AskCancelAdjournOrNewGamePayload");
                case MessageType.ACCEPT_NEW_GAME when message.Payload is GameRoomIdPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.AcceptStartNewGame(this);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.ACCEPT_NEW_GAME:
                    throw new Exception("Bad GameRoomIdPayload");
                case MessageType.DECLINE_NEW_GAME when message.Payload is DeclineCancelAdjournOrNewGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.DeclineStartNewGame(this, payload);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.DECLINE_NEW_GAME:
                    throw new Exception("Bad DeclineCancelAdjournOrNewGamePayload");
                case MessageType.ASK_CANCEL_GAME when message.Payload is AskCancelAdjournOrNewGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.TryAskCancelGame(this, payload);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.ASK_CANCEL_GAME:
                    throw new Exception("Bad AskCancelAdjournOrNewGamePayload");
                case MessageType.ACCEPT_CANCEL_GAME when message.Payload is GameRoomIdPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.AcceptCancelGame(this, true);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.ACCEPT_CANCEL_GAME:
                    throw new Exception("Bad GameRoomIdPayload");
                case MessageType.DECLINE_CANCEL_GAME when message.Payload is DeclineCancelAdjournOrNewGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.DeclineCancelGame(this, payload);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.DECLINE_CANCEL_GAME:
                    throw new Exception("Bad DeclineCancelAdjournOrNewGamePayload");
                case MessageType.ASK_ADJOURN_GAME when message.Payload is AskCancelAdjournOrNewGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.AskAdjournGame(this, message.SenderId, payload);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.ASK_ADJOURN_GAME:
                    throw new Exception("Bad AskCancelAdjournOrNewGamePayload");
                case MessageType.ACCEPT_ADJOURN_GAME when message.Payload is GameRoomIdPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.AcceptAdjournGame(this);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.ACCEPT_ADJOURN_GAME:
                    throw new Exception("Bad GameRoomIdPayload");
                case MessageType.DECLINE_ADJOURN_GAME when message.Payload is DeclineCancelAdjournOrNewGamePayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.DeclineAdjournGame(this, payload);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.DECLINE_ADJOURN_GAME:
                    throw new Exception("Bad DeclineCancelAdjournOrNewGamePayload");
                case MessageType.PAUSE_GAME when message.Payload is GameRoomIdPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.PauseGame(this);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.PAUSE_GAME:
                    throw new Exception("Bad GameRoomIdPayload");
                case MessageType.RESUME_GAME when message.Payload is GameRoomIdPayload payload:
                {
                    string gameRoomId = payload.GameRoomId;
                    if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                    {
                        gameRoom.ResumeGame(this);
                    }
                    else
                    {
                        throw new Exception("GameRooms should contain gameRoomId");
                    }

                    break;
                }
                case MessageType.RESUME_GAME:
                    throw new Exception("Bad GameRoomIdPayload");
                case MessageType.RETRIEVE_RANKING when message.Payload is RetrieveRankingPayload retrieveRankingPayload:
                {
                    // Sorting can take time, so it runs on the thread pool and this handler
                    // returns at once; SendRanking sends the reply.
                    Task.Run(() => TrySortAndSendRanking(message.SenderId, retrieveRankingPayload.TopRanking));
                    break;
                }
                case MessageType.RETRIEVE_RANKING:
                    throw new Exception("Bad RetrieveRankingPayload");
                case MessageType.TRY_CHOOSE_DG_OPPONENT when message.Payload is PlayerIdPayload payload:
                {
                    TryChooseDelayedGameOpponent(message.SenderId, payload.PlayerId);
                    break;
                }
                case MessageType.TRY_CHOOSE_DG_OPPONENT:
                    throw new Exception("Bad PlayerIdPayload");
                case MessageType.CREATE_DG_MATCH when message.Payload is CreateClassicDgMatchPayload payload:
                {
                    CreateDgMatch(message.SenderId, payload);
                    break;
                }
                case MessageType.CREATE_DG_MATCH:
                    throw new Exception("Bad CreateClassicDgMatchPayload");
                case MessageType.TRY_FIND_MATCHMAKING_GAME when message.Payload is FindMatchmakingGamePayload findMatchmakingGamePayload:
                    // The search starts 2500 ms after the request instead of immediately.
                    Tools.ThreadTool.Delay(2500, () => TryFindMatchmakingGame(message.SenderId, findMatchmakingGamePayload));
                    break;
                case MessageType.TRY_FIND_MATCHMAKING_GAME:
                    throw new Exception("Bad FindMatchmakingGamePayload");
                case MessageType.ACCEPT_DG_INVITATION when message.Payload is MatchIdAndPlayerIdPayload payload:
                {
                    ServerBackup.ServerBackupAcceptDgGameTask.Run(this, payload.MatchId, payload.PlayerId, message.SenderId);
                    break;
                }
                case MessageType.ACCEPT_DG_INVITATION:
                    throw new Exception("Bad MatchIdAndPlayerIdPayload");
                case MessageType.DECLINE_DG_INVITATION when message.Payload is MatchIdAndPlayerIdPayload payload:
                {
                    int matchId = payload.MatchId;
                    string playerWhoDeclinedInvitationId = message.SenderId;
                    string playerWhoReceivedDeclinedInvitationId = payload.PlayerId;
                    ServerBackup.ServerBackupDeclineDgGame.Run(this, matchId, playerWhoReceivedDeclinedInvitationId, playerWhoDeclinedInvitationId);
                    break;
                }
                case MessageType.DECLINE_DG_INVITATION:
                    throw new Exception("Bad MatchIdAndPlayerIdPayload");
                case MessageType.NOTIFICATION_TOKEN when message.Payload is NotificationTokenPayload notificationTokenPayload:
                {
                    TryUpdateNotificationToken(message.SenderId, notificationTokenPayload.DeviceId, notificationTokenPayload.Token);
                    break;
                }
                case MessageType.NOTIFICATION_TOKEN:
                    throw new Exception("Bad NotificationTokenPayload");
                case MessageType.MAKE_OPPONENT_ABANDON_DG when message.Payload is MatchIdPlayerIdAndIndexPayload payload:
                    MakePlayerAbandonDg(message.SenderId, payload.MatchId, payload.PlayerId, payload.PlayerIndex);
                    break;
                case MessageType.MAKE_OPPONENT_ABANDON_DG:
                    throw new Exception("Bad MatchIdPlayerIdAndIndexPayload");
                case MessageType.PLAYERS_LIST_REQUEST when message.Payload is PlayersListRequestPayload payload:
                {
                    FindAndSendPlayersList(message.SenderId, payload.StartLetters);
                    break;
                }
                case MessageType.PLAYERS_LIST_REQUEST:
                    throw new Exception("Bad PlayersListRequestPayload");
                default:
                    // Any type not handled above goes to the base server's handler.
                    base.MessageReceived(srcSocket, message);
                    break;
            }
        }

        /// <summary>
        /// Replies even when the search finds nobody, with an empty list, so a response always goes
        /// out.
        /// </summary>
        private void FindAndSendPlayersList(string senderId, string searchString)
        {
            IEnumerable<SimpleEloPlayer> recentPlayers = GetRecentPlayersListFromSearchString(searchString, senderId);
            Message sendPlayersListResponseMessage = new Message(MessageType.PLAYERS_LIST_REQUEST_RESPONSE, Id,
                new PlayersListRequestResponsePayload(recentPlayers));
            TrySendMessage(senderId, sendPlayersListResponseMessage); // Client has to wait for a response
        }

        /// <summary>
        /// Forces a player out of a delayed match. When the match is loaded, the room decides
        /// whether it is allowed and abandons at its current round with a time of 0. Otherwise the
        /// match is fetched from backup on a background task and forfeited only if the sender is
        /// one of its players, may force the abandon, and playerId is the player to play at exactly
        /// playerIndex. If any check fails, the method ends silently.
        /// </summary>
        private void MakePlayerAbandonDg(string senderId, int matchId, string playerId, int playerIndex)
        {
            IClassicBaseGameRoom delayedGameRoom = GetDgRoomFromMatchId(matchId);
            if (delayedGameRoom != null)
            {
                // GetDgRoomFromMatchId returns only ClassicDgGameRoom instances, so this cast
                // yields a room here.
                ClassicDgGameRoom dgRoom = delayedGameRoom as ClassicDgGameRoom;
                if (dgRoom.CanMakeOpponentAbandon(senderId, playerId))
                {
                    dgRoom.TryAbandonGame(this, playerId, dgRoom.CurrentPlayedRoundNum, 0, true);
                }
            }
            else
            {
                Task.Run(async () =>
                {
                    // As in the room, by the rule of the players' own list: another player of the match, against the player to play.
                    IRetrievedBaseClassicMatchInfo match = (await ServerBackupRetrieveDgMatchTask.Retrieve(this, matchId)).second;
                    ClassicDgSimpleInfo dgInfo = match != null ? new ClassicDgSimpleInfo(match) : null;
                    if (dgInfo != null && dgInfo.Players.Contains(senderId) && dgInfo.CanMakeOpponentAbandon(senderId) &&
                        dgInfo.IsMyTurn(playerId) && dgInfo.GetPlayerTurnIndex(playerId) == playerIndex)
                    {
                        // The forfeit runs directly on the backup with the match id and the
                        // player's turn index, since no room exists to do it.
                        await ServerBackupForfeit.Run(this, null, matchId, playerIndex, null);
                    }
                });
            }
        }

        /// <summary>
        /// Runs CleanUpTchatDb at the next 06:00 local time and, after each run, schedules itself
        /// again, so the cleanup runs once a day until the token is cancelled. Example: started at
        /// 07:30, the first run waits 22.5 hours; started at 05:00, it waits one hour.
        /// </summary>
        private static void ScheduleTchatCleanUp(CancellationTokenSource token)
        {
            DateTime currentDate = DateTime.Now;
            DateTime nextCleanUpTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 6, 0, 0, 0);
            // Only strictly later times move to the next day; at exactly 06:00:00.000 the delay is
            // zero and the cleanup runs at once.
            if (currentDate > nextCleanUpTime)
            {
                nextCleanUpTime = nextCleanUpTime.AddDays(1);
            }

            TimeSpan timeLeft = nextCleanUpTime - DateTime.Now;

            // A delay under a day fits easily in an int of milliseconds (one day is 86,400,000).
            Tools.ThreadTool.Delay((int)timeLeft.TotalMilliseconds, () =>
            {
                CleanUpTchatDb();

                ScheduleTchatCleanUp(token);
            }, token);
        }

        /// <summary>
        /// Deletes chat database files whose newest message is more than three months old. For each
        /// .db file in the chat folder, it reads the whole tchat_backup table, takes the timestamp
        /// of the last row returned, and compares it with now minus three months. A file without
        /// that table, or with no rows, is kept. After a deletion that really removed the file, a
        /// file name that parses as an integer is taken as a match id and dropped from
        /// TchatLastMessagesStore.
        /// </summary>
        private static void CleanUpTchatDb()
        {
            string tchatDbFolder = ClassicDgGameRoom.GetTchatDbFolder;
            if (FileTool.DoesFolderExist(tchatDbFolder))
            {
                DateTime lastMessagesLimit = DateTime.Now.AddMonths(-3);

                List<string> dbFilesPath = new List<string>();
                FileTool.ListAllFiles(tchatDbFolder, dbFilesPath, "db");
                foreach (string dbFilePath in dbFilesPath)
                {
                    // Path.Combine returns the second argument unchanged when it is rooted, so
                    // this works whether the listed entries are names or full paths.
                    string tchatFilePath = Path.Combine(tchatDbFolder, dbFilePath);

                    SqliteConnection tchatDb = DatabaseTool.OpenDb(tchatFilePath, false);
                    bool isTooOld = false;
                    if (DatabaseTool.DoesTableExist(tchatDb, "tchat_backup"))
                    {
                        List<TchatLine> lastMessages = SqliteHelper.Table<TchatLine>(tchatDb);
                        if (lastMessages.Any() && DateTools.ParseTchatTimestamp(lastMessages.Last().Timestamp) < lastMessagesLimit)
                        {
                            isTooOld = true;
                        }
                    }

                    // The connection is closed before any delete, since an open connection can
                    // keep the file from being removed on some platforms.
                    DatabaseTool.CloseReadOnlyDatabase(tchatDb);

                    if (isTooOld)
                    {
                        FileTool.TryDeleteFile(tchatFilePath);
                        // Checking that the file is really gone avoids dropping cached last
                        // messages for a match whose file survived.
                        if (!File.Exists(tchatFilePath) && int.TryParse(Path.GetFileNameWithoutExtension(dbFilePath), out int removedMatchId))
                        {
                            TchatLastMessagesStore.Remove(removedMatchId);
                        }

                        Logger.Log($"Tchat file {dbFilePath} removed");
                    }
                }
            }
        }

        /// <summary>
        /// Hands the recurring DG jobs to DgChronicTasksManager with the shared cancellation token.
        /// </summary>
        private static void StartDgChronicTasks(CancellationTokenSource token)
        {
            DgChronicTasksManager.Start(token);
        }

        /// <summary>
        /// Handles a request to open a delayed match. During maintenance it fails at once.
        /// Otherwise a connected player first leaves any delayed room they are in, then either
        /// joins the room already holding the match or starts a backup retrieval, which may reuse a
        /// connection-time prefetch. Each step is marked on the tracker started in
        /// HandleMessageReceived.
        /// </summary>
        private void JoinDgRoom(string playerId, int matchId)
        {
            MarkDgMatchRetrievalPerformance(playerId, matchId, "join_request_processing_started");

            if (IsRennetoServerInMaintenance)
            {
                MatchRetrievingFailed("Le serveur est en maintenance.", playerId, matchId);
                return;
            }

            if (IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> serverPlayerInfo))
            {
                if (IsInDgRoom(playerId))
                {
                    // To move into a game room, must leave the previous one
                    RemovePlayerFromGameRoom(serverPlayerInfo);
                    MarkDgMatchRetrievalPerformance(playerId, matchId, "previous_delayed_room_removed");
                }

                IClassicBaseGameRoom dg = GameRooms.Values.FirstOrDefault(gameRoom => gameRoom.MatchId.Equals(matchId));
                if (dg != null)
                {
                    // Any prefetch for this match is removed and dropped because the loaded room
                    // makes it unnecessary; otherwise it would be held until its lifetime ends.
                    TakeNotificationDgMatchPrefetch(playerId, matchId);
                    // A suspended room is refused with an explicit message rather than joined.
                    if (dg.BackupFailure != null)
                    {
                        MatchRetrievingFailed("Ce match est suspendu à la suite d'une erreur de sauvegarde. Une intervention est nécessaire.",
                                playerId,
                                matchId);
                        return;
                    }

                    MarkDgMatchRetrievalPerformance(playerId, matchId, "existing_room_found");
                    TryJoinRoom(playerId, dg.RoomId);
                    CompleteDgMatchRetrievalPerformance(playerId, matchId, "existing_room_join_queued");
                }
                else
                {
                    MarkDgMatchRetrievalPerformance(playerId, matchId, "renneto_match_retrieval_queued");
                    RetrieveBackupDgGame(playerId, matchId);
                }
            }
            else
            {
                // Closes the tracker so it does not stay in DgMatchRetrievalPerformances after a
                // request that cannot go on.
                CompleteDgMatchRetrievalPerformance(playerId, matchId, "player_not_connected");
                Logger.LogError("CLASSIC ERROR | ServerConnectedPlayers should contain player ID [" + playerId + "]");
            }
        }

        private bool IsInDgRoom(string playerId)
        {
            IClassicBaseGameRoom gameRoom = GetRoom(playerId);
            return gameRoom is { IsDelayedGame: true };
        }

        /// <summary>
        /// Sends a single INVITATION_DG_ACCEPTED message to all the given players at once.
        /// </summary>
        private void SendInvitationDgAcceptedMessage(int matchId, IEnumerable<string> dstPlayersId)
        {
            Message acceptInvitationErrorMessage = new Message(MessageType.INVITATION_DG_ACCEPTED, Id,
                new MatchIdPayload(matchId));
            TrySendMessage(acceptInvitationErrorMessage, dstPlayersId);
        }

        /// <summary>
        /// toInviter tells the receiving client whether it is the player whose invitation was
        /// declined; DgInvitationDeclined sets it per recipient.
        /// </summary>
        private void SendInvitationDgDeclinedMessage(int matchId, string dstPlayerId, bool toInviter)
        {
            Message declineInvitationErrorMessage = new Message(MessageType.INVITATION_DG_DECLINED, Id,
                new InvitationDgDeclinedPayload(matchId, toInviter));
            TrySendMessage(dstPlayerId, declineInvitationErrorMessage);
        }

        private void RetrieveBackupGame(string senderId, int matchId)
        {
            ServerBackupRetrieveMatchTask.Execute(this, senderId, matchId, false);
        }

        /// <summary>
        /// When a prefetch exists, its task is passed along and may already be finished; otherwise
        /// null is passed.
        /// </summary>
        private void RetrieveBackupDgGame(string senderId, int matchId)
        {
            Task<Utils.Pair<string, IRetrievedBaseClassicMatchInfo>> notificationPrefetchTask =
                TakeNotificationDgMatchPrefetch(senderId, matchId);
            if (notificationPrefetchTask != null)
            {
                MarkDgMatchRetrievalPerformance(senderId, matchId, "notification_prefetch_reused");
            }

            ServerBackupRetrieveDgMatchTask.Execute(this, senderId, matchId, notificationPrefetchTask);
        }

        // Matchmaking game finding
        private void TryFindMatchmakingGame(string playerId, FindMatchmakingGamePayload findMatchmakingGamePayload)
        {
            ServerBackupFindMatchmakingGameTask.Execute(this, playerId, findMatchmakingGamePayload.GameType,
                findMatchmakingGamePayload.GameSettings, findMatchmakingGamePayload.IsJokerGame, findMatchmakingGamePayload.OdsNum,
                findMatchmakingGamePayload.Settings);
        }

        public void MatchmakingGameFindingFailed(string playerId, string errorMessage)
        {
            Message findMatchmakingGameErrorMessage = new Message(MessageType.MATCHMAKING_GAME_FINDING_ERROR, Id,
                ErrorMessagePayload.Build(errorMessage));
            TrySendMessage(playerId, findMatchmakingGameErrorMessage);
        }

        /// <summary>
        /// Sends the requester the match that was found. When the player at index 0 of the match is
        /// connected, that player is also told about the pairing, with the id and name of the
        /// player at index 1. If the player at index 0 is offline, no update is sent to them.
        /// </summary>
        public void MatchmakingGameFound(string playerId, RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson> match)
        {
            ClassicDgSimpleInfo dgInfo = new ClassicDgSimpleInfo(match);

            Message sendMatchmakingGameFoundMessage = new Message(MessageType.MATCHMAKING_GAME_FOUND, Id, new DgInfoPayload(dgInfo));
            TrySendMessage(playerId, sendMatchmakingGameFoundMessage);

            string opponentPlayerId = match.Players[0].Id;
            if (IsPlayerConnectedToServer(opponentPlayerId, out _))
            {
                Message updateMatchmakingPairingDgInfoMessage = new Message(MessageType.UPDATE_MATCHMAKING_PAIRING_DG_INFO, Id,
                    new ClassicMatchmakingDgUpdatePayload(dgInfo.MatchId, dgInfo.TurnIndex, dgInfo.Scores, dgInfo.State, dgInfo.Players[1],
                        dgInfo.PlayersName[1]));
                TrySendMessage(opponentPlayerId, updateMatchmakingPairingDgInfoMessage);
            }
        }

        /// <summary>
        /// An empty settings list becomes NO_MATCHMAKING_GAME_TYPE_FOUND, carrying only the game
        /// type that was searched.
        /// </summary>
        public void MatchmakingGameSettingsListRetrieved(string playerId, MatchmakingGameType gameType, ClassicDgSettings dgSettings,
            IEnumerable<GlobalGameSettings> matchmakingGameSettings)
        {
            Message sendMatchmakingGameTypesFoundMessage;
            if (matchmakingGameSettings.Any())
            {
                sendMatchmakingGameTypesFoundMessage = new Message(MessageType.MATCHMAKING_GAME_TYPES_FOUND, Id,
                    new MatchmakingGameSettingsListPayload(matchmakingGameSettings, dgSettings));
            }
            else
            {
                sendMatchmakingGameTypesFoundMessage = new Message(MessageType.NO_MATCHMAKING_GAME_TYPE_FOUND, Id,
                    new MatchmakingGameTypePayload(gameType));
            }

            TrySendMessage(playerId, sendMatchmakingGameTypesFoundMessage);
        }

        /// <summary>
        /// A null error in the eligibility result means success, and the found opponent is sent
        /// back; otherwise only the error text is sent.
        /// </summary>
        private void TryChooseDelayedGameOpponent(string senderId, string opponentPlayerId)
        {
            Pair<ClassicOnlinePlayer, string> result = IsEligibleForDelayedGame(senderId, opponentPlayerId);
            Message sendMessage = result.second == null
                ? new Message(MessageType.CAN_BE_DG_OPPONENT, Id, new OnlinePlayerPayload<ClassicOnlinePlayer>(result.first))
                : new Message(MessageType.CHOOSE_DG_OPPONENT_ERROR, Id, ErrorMessagePayload.Build(result.second));

            TrySendMessage(senderId, sendMessage);
        }

        /// <summary>
        /// The in-game message reaches only a connected invitee, but a push notification is
        /// attempted whatever the connection state.
        /// </summary>
        public void InviteToPlayDelayedGame(ClassicOnlinePlayer inviterPlayer, string invitedPlayerId, ClassicDgSimpleInfo dgInfo)
        {
            if (IsPlayerConnectedToServer(invitedPlayerId, out _))
            {
                // Player invited is logged to the server, invitation sent to her/him
                SendDgInvitationMessage(inviterPlayer, invitedPlayerId, dgInfo);
            }

            TrySendDgNotificationPush(DgNotificationType.INVITATION, invitedPlayerId, dgInfo.MatchId, inviterPlayer.CompleteName, dgInfo.GameSettings);
        }

        /// <summary>
        /// A creator who has gone offline gets no confirmation, and nothing is queued for later.
        /// </summary>
        public void SendDgCreatedToCreatorPlayer(string inviterPlayerId, ClassicDgSimpleInfo dgInfo)
        {
            if (IsPlayerConnectedToServer(inviterPlayerId, out _))
            {
                // Player has created a delayed game, notification confirming that is sent to them
                SendDgCreatedMessage(inviterPlayerId, dgInfo);
            }
        }

        private void SendDgCreatedMessage(string inviterPlayerId, ClassicDgSimpleInfo dgInfo)
        {
            Message sendDgCreatedMessage = new Message(MessageType.DG_CREATED_UPDATE, Id, new DgInfoPayload(dgInfo));
            TrySendMessage(inviterPlayerId, sendDgCreatedMessage);
        }

        private void SendDgInvitationMessage(ClassicOnlinePlayer inviterPlayer, string invitedPlayerId, ClassicDgSimpleInfo dgInfo)
        {
            Message invitationDgMessage = new Message(MessageType.INVITE_TO_PLAY_DG, Id, new ClassicPlayerAndDgInfoPayload(inviterPlayer, dgInfo));
            TrySendMessage(invitedPlayerId, invitationDgMessage);
        }

        private void SendRemindToPlayDgMessage(string playerId, int matchId)
        {
            Message remindToPlayDgMessage = new Message(MessageType.REMIND_TO_PLAY_DG, Id, new MatchIdPayload(matchId));
            TrySendMessage(playerId, remindToPlayDgMessage);
        }

        private void SendCanMakeOpponentAbandonDgMessage(string playerId, int matchId)
        {
            Message remindToPlayDgMessage = new Message(MessageType.CAN_MAKE_OPP_ABANDON_DG, Id, new MatchIdPayload(matchId));
            TrySendMessage(playerId, remindToPlayDgMessage);
        }

        /// <summary>
        /// Creates a new delayed match room for the sender. During maintenance, a non-local server
        /// refuses with a backup error. Under the connected-players lock, the sender leaves any
        /// room they are in, then the new room is created and handed to HandleGameRoomCreation.
        /// </summary>
        private void CreateDgMatch(string playerId, CreateClassicDgMatchPayload createMatchPayload)
        {
            // Don't allow to create game rooms during server maintenance
            if (!IsLocal && IsRennetoServerInMaintenance)
            {
                HandleDgBackupProblem("creer_match", "Le serveur est en maintenance.", playerId);
                return;
            }

            // TryLogLockInfo is called before entering the lock (true), after entering it (false)
            // and after leaving it; the same pattern wraps every lock in this class.
            Logger.TryLogLockInfo("ServerConnectedPlayers 5", true);
            lock (ServerConnectedPlayers)
            {
                Logger.TryLogLockInfo("ServerConnectedPlayers 5", false);
                if (IsPlayerConnectedToServer(playerId, out var serverPlayerInfo))
                {
                    if (IsInRoom(playerId))
                    {
                        RemovePlayerFromGameRoom(serverPlayerInfo);
                    }

                    ClassicDgGameRoom gameRoom = CreateClassicDgGameRoom(createMatchPayload);
                    // IsInRoom is evaluated again after the removal above, so the flag reflects
                    // the state after leaving.
                    HandleGameRoomCreation(gameRoom, serverPlayerInfo, IsInRoom(playerId));
                }
                else
                {
                    // The release is logged before throwing because the exception skips the
                    // release log after the lock block.
                    Logger.TryLogLockInfo("ServerConnectedPlayers 5-1", Logger.LockState.Release);
                    throw new Exception("ServerConnectedPlayers should contain player ID");
                }
            }

            Logger.TryLogLockInfo("ServerConnectedPlayers 5-2", Logger.LockState.Release);
        }

        /// <summary>
        /// Checks whether opponentPlayerId can be chosen as a delayed-game opponent. It returns the
        /// player with a null error, or an error text. Refused cases are choosing oneself, an id
        /// found neither among licensees (expired licenses excluded) nor in the last-connection
        /// records, and a player not connected within the last 45 days. The 45-day rule also
        /// applies to licensees.
        /// </summary>
        private Pair<ClassicOnlinePlayer, string> IsEligibleForDelayedGame(string senderId, string opponentPlayerId)
        {
            ClassicOnlinePlayer opponentPlayer = null;
            string errorMessage = null;

            if (senderId.Equals(opponentPlayerId))
            {
                errorMessage = "Vous ne pouvez pas jouer contre vous-même.";
            }
            else
            {
                Logger.TryLogLockInfo("RetrievePlayerInfoLock 1", true);
                // RetrievePlayerInfoLock is also taken while loading restored rooms in
                // CreateRetrievedBackupGame and CreateRetrievedBackupDgGame.
                lock (RetrievePlayerInfoLock)
                {
                    Logger.TryLogLockInfo("RetrievePlayerInfoLock 1", false);
                    if (OnlinePlayer.IsPlayerLicencie(opponentPlayerId))
                    {
                        opponentPlayer =
                            InstantiatePlayerFromId(opponentPlayerId, default, default, excludePlayersWithExpiredLicense: true); // Retrieve player from Licencies.db
                    }
                    else
                    {
                        // For non-licensees, the first and last name come from the last-connection
                        // record; null means the id has no usable record.
                        Pair<string, string> onlinePlayer = GetRecentlyConnectedPlayerInfo(opponentPlayerId);
                        if (onlinePlayer != null)
                        {
                            opponentPlayer = InstantiatePlayerFromId(opponentPlayerId, onlinePlayer.first, onlinePlayer.second,
                                excludePlayersWithExpiredLicense: true);
                        }
                    }

                    if (opponentPlayer == null)
                    {
                        errorMessage = "La personne n'a pas pu être trouvée dans la base de données";
                    }
                    else if (!HasPlayerBeenRecentlyConnected(opponentPlayer.PlayerId))
                    {
                        // 45 must equal the day limit in HasPlayerBeenRecentlyConnected for this
                        // message to match the check.
                        errorMessage = "La personne choisie ne s'est pas connectée sur ClassiJeu depuis " + 45 +
                                       " jours, elle ne peut donc pas être choisie comme adversaire.";
                    }
                }

                Logger.TryLogLockInfo("RetrievePlayerInfoLock 1-1", Logger.LockState.Release);
            }

            return new Pair<ClassicOnlinePlayer, string>(opponentPlayer, errorMessage);
        }

        /// <summary>
        /// Sends a push only when the player has at least one stored token. The platform layer
        /// receives all the tokens at once, together with the optional result, forfeit and turn
        /// details.
        /// </summary>
        public void TrySendDgNotificationPush(DgNotificationType type, string playerId, int matchId, string opponentName,
            GlobalGameSettings settings = null, GameResultType? result = null, bool? forfeit = null, bool? isMyTurn = null)
        {
            IEnumerable<string> notificationTokens = GetNotificationTokens(playerId);
            if (notificationTokens.Any())
            {
                // Send all invitations to players, if connected to the server
                PlatformDependant.Get().SendDgNotificationPush(this, type, playerId, notificationTokens,
                    matchId, opponentName, settings, result, forfeit, isMyTurn);
            }
        }

        /// <summary>
        /// Base bookkeeping runs first. The HashSet ignores repeats, so a player who reconnects
        /// several times in a day counts once.
        /// </summary>
        protected override void NewPlayerConnected(string playerId)
        {
            base.NewPlayerConnected(playerId);
            ConnectedPlayersOfTheDay.Add(playerId);
        }

        /// <summary>
        /// Uses the same daily scheduling as ScheduleTchatCleanUp, also at 06:00. Each run writes
        /// the day's count, empties the set and schedules the next run.
        /// </summary>
        private void ScheduleConnectedUsersLog(CancellationTokenSource token)
        {
            DateTime currentDate = DateTime.Now;
            DateTime nextLogTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 6, 0, 0, 0);
            if (currentDate > nextLogTime)
            {
                nextLogTime = nextLogTime.AddDays(1);
            }

            TimeSpan timeLeft = nextLogTime - DateTime.Now;

            Tools.ThreadTool.Delay((int)timeLeft.TotalMilliseconds, () =>
            {
                LogDayConnectedUsers();

                ConnectedPlayersOfTheDay.Clear();
                ScheduleConnectedUsersLog(token);
            }, token);
        }

        /// <summary>
        /// Appends one line to users.txt in the app directory: the previous day's date in
        /// yyyy-MM-dd form, a tab and the count. The date is the previous day's because the job
        /// runs at 06:00 and the set covers the day before; 42 distinct players give a line ending
        /// in a tab and 42.
        /// </summary>
        private void LogDayConnectedUsers()
        {
            string filePath = Path.Combine(BasePaths.AppDirectoryPath, "users.txt");
            var connectedPlayersCount = ConnectedPlayersOfTheDay.Count;
            var lastDate = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            string logText = $"{lastDate}\t{connectedPlayersCount}";
            FileTool.WriteIntoFile(filePath, logText, append: true);
        }

        /// <summary>
        /// Stores a device's push token for a player in notification_tokens.db, one record per
        /// player with one token per device. Local servers and null tokens are ignored. When
        /// expectedSocket is given, the write happens only if the player is still connected on that
        /// exact socket, so a late update from a replaced connection is skipped. Any exception is
        /// logged and swallowed.
        /// </summary>
        protected override void TryUpdateNotificationToken(string playerId, string deviceId, string token, Socket expectedSocket = null)
        {
            if (!IsLocal && token != null)
            {
                string serverDbFilesFolder = GetServerDbFilesFolder;
                try
                {
                    // The folder is created on first use; if that fails, nothing is stored.
                    if (FileTool.DoesFolderExist(serverDbFilesFolder) || FileTool.CreateDirectory(serverDbFilesFolder))
                    {
                        Logger.TryLogLockInfo("NotificationTokenLock 1", true);
                        lock (NotificationTokenLock)
                        {
                            Logger.TryLogLockInfo("NotificationTokenLock 1", false);
                            if (expectedSocket == null ||
                                (IsPlayerConnectedToServer(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> player) &&
                                 player.Socket == expectedSocket))
                            {
                                SqliteConnection tokensDb = DatabaseTool.OpenDb(Path.Combine(serverDbFilesFolder,
                                    "notification_tokens.db"));

                                // Create, delete and insert share one transaction so they are
                                // committed together.
                                SqliteTransaction transaction = tokensDb.BeginTransaction();

                                NotificationTokens notificationTokens = null;
                                // A new table holds no record yet, so the lookup is skipped.
                                if (!DatabaseTool.DoesTableExist(tokensDb, "tokens"))
                                {
                                    SqliteHelper.CreateTable<NotificationTokens>(tokensDb);
                                }
                                else
                                {
                                    notificationTokens = SqliteHelper.Find<NotificationTokens>(tokensDb, playerId);
                                }

                                if (notificationTokens != null)
                                {
                                    // The row is deleted and the updated object inserted again,
                                    // which acts as an update of the player's record.
                                    SqliteHelper.Delete<NotificationTokens>(tokensDb, notificationTokens.LicenseNumber);
                                    notificationTokens.ReplaceOrAdd(deviceId, token);
                                }
                                else
                                {
                                    notificationTokens = new NotificationTokens(playerId, deviceId, token);
                                }

                                SqliteHelper.Insert(tokensDb, notificationTokens);

                                transaction.Commit();
                                DatabaseTool.CloseReadOnlyDatabase(tokensDb);
                            }
                        }

                        Logger.TryLogLockInfo("NotificationTokenLock 1", Logger.LockState.Release);
                    }
                    else
                    {
                        Logger.Log("Folder " + serverDbFilesFolder + " can't be created");
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Error while logging new " + playerId + " token: " + e);
                }
            }
        }

        /// <summary>
        /// Returns every device token stored for the player. The list is empty when the folder,
        /// table or record is missing or reading fails, and is never null.
        /// </summary>
        private IEnumerable<string> GetNotificationTokens(string playerId)
        {
            List<string> notificationTokens = new List<string>();

            string serverDbFilesFolder = GetServerDbFilesFolder;
            try
            {
                if (FileTool.DoesFolderExist(serverDbFilesFolder))
                {
                    Logger.TryLogLockInfo("NotificationTokenLock 2", true);
                    lock (NotificationTokenLock)
                    {
                        Logger.TryLogLockInfo("NotificationTokenLock 2", false);
                        SqliteConnection tokensDb =
                            DatabaseTool.OpenDb(Path.Combine(serverDbFilesFolder, "notification_tokens.db"), false);

                        if (DatabaseTool.DoesTableExist(tokensDb, "tokens"))
                        {
                            var token = SqliteHelper.Find<NotificationTokens>(tokensDb, playerId);
                            if (token != null)
                            {
                                notificationTokens.AddRange(token.TokensByDeviceId.Values);
                            }
                        }

                        DatabaseTool.CloseReadOnlyDatabase(tokensDb);
                    }

                    Logger.TryLogLockInfo("NotificationTokenLock 2", Logger.LockState.Release);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error while retrieving " + playerId + " token: " + e);
            }

            return notificationTokens;
        }

        /// <summary>
        /// Removes the given tokens from the player's record using the same delete-and-reinsert
        /// pattern, inside a transaction and under NotificationTokenLock. A missing folder, table
        /// or record leaves everything unchanged, and exceptions are logged.
        /// </summary>
        public override void RemoveNotificationTokens(string playerId, IEnumerable<string> tokensToRemove)
        {
            string serverDbFilesFolder = GetServerDbFilesFolder;
            try
            {
                if (FileTool.DoesFolderExist(serverDbFilesFolder))
                {
                    Logger.TryLogLockInfo("NotificationTokenLock 3", true);
                    lock (NotificationTokenLock)
                    {
                        Logger.TryLogLockInfo("NotificationTokenLock 3", false);
                        SqliteConnection tokensDb =
                            DatabaseTool.OpenDb(Path.Combine(serverDbFilesFolder, "notification_tokens.db"), false);

                        if (DatabaseTool.DoesTableExist(tokensDb, "tokens"))
                        {
                            SqliteTransaction transaction = tokensDb.BeginTransaction();

                            NotificationTokens token = SqliteHelper.Find<NotificationTokens>(tokensDb, playerId);
                            if (token != null)
                            {
                                SqliteHelper.Delete<NotificationTokens>(tokensDb, token.LicenseNumber);
                                token.RemoveTokens(tokensToRemove);
                                SqliteHelper.Insert(tokensDb, token);
                            }

                            transaction.Commit();
                        }

                        DatabaseTool.CloseReadOnlyDatabase(tokensDb);
                    }

                    Logger.TryLogLockInfo("NotificationTokenLock 3", Logger.LockState.Release);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error while removing tokens of " + playerId + " : " + e);
            }
        }

        /// <summary>
        /// Restores the room's match again from backup into a clone. The GameRooms indexer throws
        /// KeyNotFoundException when the room id is unknown.
        /// </summary>
        public void MoveToCloneRoom(string playerId, string gameRoomId)
        {
            ServerBackupRetrieveMatchTask.Execute(this, playerId, GameRooms[gameRoomId].MatchId, moveToCloneRoom: true);
        }

        /// <summary>
        /// Sorts again only when SortedPlayersRankingUpToDate is false, then replies. The elapsed
        /// milliseconds, sort included, are logged.
        /// </summary>
        private void TrySortAndSendRanking(string askerPlayerId, bool isTopRanking)
        {
            long sortingSendingTime = StopwatchUtils.CurrentTickTimeMillis();

            if (!SortedPlayersRankingUpToDate)
            {
                SortRanking();
            }

            SendRanking(askerPlayerId, isTopRanking);

            sortingSendingTime = StopwatchUtils.CurrentTickTimeMillis() - sortingSendingTime;
            Logger.Log("Sorting/sending ranking time: " + sortingSendingTime + " ms");
        }

        /// <summary>
        /// Rebuilds SortedPlayersRanking from a snapshot of PlayersRankCache, highest Elo first,
        /// using competition ranking: tied players share a rank, and the next player's rank is its
        /// position. Example: Elos 1800, 1700, 1700, 1600 give ranks 1, 2, 2, 4. Locks are taken in
        /// the order PlayersRankCache then SortedPlayersRanking, and any code that holds both must
        /// keep that order.
        /// </summary>
        private void SortRanking()
        {
            Logger.TryLogLockInfo("PlayersRankCache 1", true);
            lock (PlayersRankCache)
            {
                Logger.TryLogLockInfo("PlayersRankCache 1", false);
                List<Pair<string, int>> playersRank = PlayersRankCache
                    .Select(keyValuePair => new Pair<string, int>(keyValuePair.Key, keyValuePair.Value)).ToList();
                // List.Sort is not stable, so the order among tied players may change from one
                // sort to the next.
                playersRank.Sort(new PlayersRankComparator());

                Logger.TryLogLockInfo("SortedPlayersRanking 1", true);
                lock (SortedPlayersRanking)
                {
                    Logger.TryLogLockInfo("SortedPlayersRanking 1", false);
                    SortedPlayersRanking.Clear();

                    // rankingSeparator holds the rank of the current tie group. lastPlayerRank
                    // starts at int.MaxValue, so the first player opens a new group; if its Elo
                    // were int.MaxValue it would still get rank 1.
                    var rankingSeparator = 1;
                    var lastPlayerRank = int.MaxValue;
                    foreach (Pair<string, int> playerIdWithRank in playersRank)
                    {
                        int rank;
                        if (lastPlayerRank == playerIdWithRank.second)
                        {
                            rank = rankingSeparator;
                        }
                        else
                        {
                            // A new group's rank is the 1-based position of its first player: with
                            // three players already listed, the next distinct Elo gets rank 4.
                            rank = SortedPlayersRanking.Count + 1;
                            rankingSeparator = rank;
                            lastPlayerRank = playerIdWithRank.second;
                        }

                        SortedPlayersRanking.Add(new PlayerRank(playerIdWithRank.first, playerIdWithRank.second, rank));
                    }

                    // Set inside both locks, once the list is complete.
                    SortedPlayersRankingUpToDate = true;
                }

                Logger.TryLogLockInfo("SortedPlayersRanking 1", Logger.LockState.Release);
            }

            Logger.TryLogLockInfo("PlayersRankCache 1", Logger.LockState.Release);
        }

        /// <summary>
        /// Builds the part of the ranking sent to askerPlayerId. A top request, or an asker absent
        /// from the ranking, gets the top of the list. A ranked player asking for their own place
        /// gets a window around their entry. Everything is read under the SortedPlayersRanking
        /// lock, and an empty result becomes an error message.
        /// </summary>
        private void SendRanking(string askerPlayerId, bool isTopRanking)
        {
            List<PlayerRank> partialRanking = new List<PlayerRank>();
            bool returnTop30 = isTopRanking;
            Logger.TryLogLockInfo("SortedPlayersRanking 2", true);
            lock (SortedPlayersRanking)
            {
                Logger.TryLogLockInfo("SortedPlayersRanking 2", false);
                bool playerInRanking = SortedPlayersRanking.Any(playerRank => playerRank.PlayerId.Equals(askerPlayerId));

                // Falls back to the top list when the asker has no entry, so a player without
                // ranked matches still receives something.
                returnTop30 |= !playerInRanking;
                if (returnTop30)
                {
                    // For the top list, a player who opens a new rank is added while fewer than 20
                    // are listed, and a player tied with the previous one while fewer than 30, so
                    // a tie at the cutoff may extend the list to 30. Example: 19 distinct ranks,
                    // then five players tied at rank 20, give 24 entries, and the next rank stops
                    // the loop. With 35 players all tied at rank 1, the list stops at 30.
                    var lastRank = 1;
                    foreach (PlayerRank playerRank in SortedPlayersRanking)
                    {
                        var rank = playerRank.Rank;

                        if (rank == lastRank)
                        {
                            if (partialRanking.Count < 30)
                            {
                                partialRanking.Add(new PlayerRank(playerRank));
                            }
                            else
                            {
                                // No need to continue, we can just return the list
                                break;
                            }
                        }
                        else
                        {
                            lastRank = rank;
                            if (partialRanking.Count < 20)
                            {
                                partialRanking.Add(new PlayerRank(playerRank));
                            }
                            else
                            {
                                // No need to continue, we can just return the list
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Get all player with same previous and same rank and the two ones after him
                    // get index of the player in the list
                    int indexInList = 0;
                    // Linear search. It always finds the asker, because this branch runs only when
                    // playerInRanking was true under the same lock.
                    while (indexInList < SortedPlayersRanking.Count)
                    {
                        if (SortedPlayersRanking[indexInList].PlayerId.Equals(askerPlayerId))
                        {
                            break;
                        }

                        indexInList++;
                    }

                    if (indexInList != SortedPlayersRanking.Count)
                    {
                        PlayerRank player = SortedPlayersRanking[indexInList];
                        partialRanking.Add(new PlayerRank(player));
                        {
                            // Walking upward, entries above are prepended one by one, and
                            // partialRanking.Count - 1 is how many are already above the asker.
                            // When a new rank starts the walk stops at 10 entries above, while
                            // players tied with the previous entry may extend it to 15. Example:
                            // with all ranks distinct and the asker in 30th place, exactly the 10
                            // players above are added.
                            var rank = player.Rank;
                            // Moving up in the list
                            for (var i = indexInList - 1; i >= 0; i--)
                            {
                                PlayerRank otherPlayer = SortedPlayersRanking[i];
                                if (otherPlayer.Rank != rank)
                                {
                                    rank = otherPlayer.Rank;
                                    if (partialRanking.Count - 1 >= 10)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (partialRanking.Count - 1 >= 15)
                                    {
                                        break;
                                    }
                                }

                                partialRanking.Insert(0, new PlayerRank(otherPlayer));
                            }
                        }

                        // Moving down in the list
                        {
                            // Walking downward uses the same limits counted by addedCount: at most
                            // 10 below, extended to 15 while players share a rank. With all ranks
                            // distinct the 10 players below are added, so a typical window has 21
                            // entries and the largest has 31.
                            var rank = player.Rank;
                            var addedCount = 0;
                            for (int i = indexInList + 1; i < SortedPlayersRanking.Count; i++)
                            {
                                var otherPlayer = SortedPlayersRanking[i];
                                if (otherPlayer.Rank != rank)
                                {
                                    if (addedCount >= 10)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (addedCount >= 15)
                                    {
                                        break;
                                    }
                                }

                                rank = otherPlayer.Rank;
                                addedCount++;
                                partialRanking.Add(new PlayerRank(otherPlayer));
                            }
                        }
                    }
                }
            }

            Logger.TryLogLockInfo("SortedPlayersRanking 2", Logger.LockState.Release);

            // The explanatory text is set only when the asker wanted their own place
            // (!isTopRanking) but got the top list (returnTop30). The non-short-circuit &
            // evaluates both sides, which makes no difference for plain bools. An empty partial
            // ranking, as when no ranks are cached, sends PLAYERS_RANKING_ERROR.
            Message sendPlayersRankingMessage = partialRanking.Any()
                ? new Message(MessageType.PLAYERS_RANKING, Id,
                    new PlayersRankingPayload(partialRanking, isTopRanking: returnTop30, askerPlayerId,
                        !isTopRanking & returnTop30
                            ? "Vous n'avez pas pu être trouvé dans le classement (vous devez avoir joué au moins un match classé pour y apparaître)."
                            : null))
                : new Message(MessageType.PLAYERS_RANKING_ERROR, Id,
                    ErrorMessagePayload.Build("Un problème est survenu lors de la récupération du classement."));
            TrySendMessage(askerPlayerId, sendPlayersRankingMessage);
        }

        /// <summary>
        /// Creates and connects one bot for a positive level; level 0 or below means no bot. Adding
        /// a bot whose id is already in BotClients throws, so each level joins only once while its
        /// client stays registered.
        /// </summary>
        protected override void TryMakeBotJoin(CommonUiManager onlineUiManager, int botLevel)
        {
            if (botLevel > 0)
            {
                BotClassicClient bot = new BotClassicClient(onlineUiManager, botLevel, IsLocal);
                if (!BotClients.TryAdd(OnlineBotHelper.GetBotId(IsLocal, botLevel), bot))
                {
                    throw new Exception("Bot client " + OnlineBotHelper.GetBotId(IsLocal, botLevel) + " was not added to BotClients");
                }

                bot.SendTryConnectAsPlayer();
            }
        }

        /// <summary>
        /// Starts one bot for each level from 1 up to the maximum level.
        /// </summary>
        public override void InitOnlineBots()
        {
            for (var botLevel = 1; botLevel <= OnlineBotHelper.GetMaxBotLevel(false); botLevel++)
            {
                TryMakeBotJoin(OnlineUiManager, botLevel);
            }
        }

        /// <summary>
        /// Order matters: base initialization runs first, then bots connect, then the daily jobs
        /// are scheduled. All jobs share one cancellation token, so cancelling it stops them all.
        /// </summary>
        public override void Init(CancellationTokenSource scheduleTasksCancellationToken)
        {
            base.Init(scheduleTasksCancellationToken);

            InitOnlineBots();

            // Server checker will not get infinite loops
            if (!(ConnectorManager.Connector).IsServerChecker)
            {
                // Launch methods that will run on schedule
                InitAndScheduleRanksCacheUpdate(scheduleTasksCancellationToken);
                ScheduleTchatCleanUp(scheduleTasksCancellationToken);
                StartDgChronicTasks(scheduleTasksCancellationToken);
                ScheduleConnectedUsersLog(scheduleTasksCancellationToken);
                ScheduleLicenciesDatabaseDailyRefresh(scheduleTasksCancellationToken);
            }
        }

        /// <summary>
        /// Runs daily at 05:00 local time, with the same next-occurrence rule as the other
        /// schedulers. Each run starts the licensee database update and schedules the next run.
        /// </summary>
        private void ScheduleLicenciesDatabaseDailyRefresh(CancellationTokenSource token)
        {
            DateTime currentDate = DateTime.Now;
            DateTime nextRefreshTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 5, 0, 0, 0);
            if (currentDate > nextRefreshTime)
            {
                nextRefreshTime = nextRefreshTime.AddDays(1);
            }

            // The delay is measured from the captured currentDate, so it targets the exact next
            // 05:00.
            TimeSpan timeLeft = nextRefreshTime - currentDate;
            Tools.ThreadTool.Delay((int)timeLeft.TotalMilliseconds, () =>
            {
                BeginScheduledLicenciesDatabaseUpdate();
                ScheduleLicenciesDatabaseDailyRefresh(token);
            }, token);
        }

        /// <summary>
        /// Asks for fresh ranks immediately, then schedules itself again for the next 03:00. An
        /// error, such as maintenance, is only logged, and the next day's attempt is still
        /// scheduled.
        /// </summary>
        private void InitAndScheduleRanksCacheUpdate(CancellationTokenSource token)
        {
            string error = TryUpdateRanksCache();
            if (error != null)
            {
                Logger.Log("InitAndScheduleRanksCacheUpdate error: " + error);
            }

            DateTime currentDate = DateTime.Now;
            DateTime nextUpdateTime = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day, 3, 0, 0, 0);
            if (currentDate > nextUpdateTime)
            {
                nextUpdateTime = nextUpdateTime.AddDays(1);
            }

            TimeSpan timeLeft = nextUpdateTime - currentDate;
            if (timeLeft <= TimeSpan.Zero)
            {
                timeLeft = TimeSpan.Zero;
            }

            Tools.ThreadTool.Delay((int)timeLeft.TotalMilliseconds, () => { InitAndScheduleRanksCacheUpdate(token); }, token);
        }

        
        /// <summary>
        /// Returns an error text during maintenance. Null only means the retrieval task was
        /// started, not that ranks have arrived.
        /// </summary>
        public string TryUpdateRanksCache()
        {
            if (IsRennetoServerInMaintenance)
            {
                return "RenneTo server in maintenance";
            }

            ServerBackupRetrieveRanksTask.Execute(this);
            return null;
        }

        /// <summary>
        /// Task for the adjournments of the current maintenance, or null when none is running. A
        /// second call during preparation awaits the same task instead of starting more.
        /// </summary>
        private Task MaintenanceAdjournments { get; set; }
        /// <summary>
        /// Increased by each MaintenanceStateChanged call. After awaiting, a call that sees a newer
        /// number returns and leaves the final state change to the newer call.
        /// </summary>
        private int MaintenanceRequestVersion { get; set; }
        /// <summary>
        /// volatile because it is written here and read through IsPreparingRennetoMaintenance by
        /// MatchRetrieved, which may run on another thread.
        /// </summary>
        private volatile bool isPreparingRennetoMaintenance;

        /// <summary>
        /// async void, so callers cannot await it and its exceptions do not reach them. When
        /// maintenance begins while backups are still enabled, it snapshots the ClassicGameRoom
        /// instances under the connected-players lock. It then starts preparing each room for
        /// maintenance, with a callback that adjourns the room to backup. Only after those tasks
        /// finish is the new state passed to the base.
        /// </summary>
        public override async void MaintenanceStateChanged(bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance, DateTime? rennetoServerMaintenanceStartTime)
        {
            int requestVersion = ++MaintenanceRequestVersion;
            // EnableRennetoServerBackup is true only while the server is not yet in maintenance,
            // so this runs on the move into maintenance, and only once while a preparation is
            // pending.
            if (isRennetoServerInMaintenance && EnableRennetoServerBackup && MaintenanceAdjournments == null)
            {
                isPreparingRennetoMaintenance = true;
                ClassicGameRoom[] rooms;
                lock (ServerConnectedPlayers)
                {
                    rooms = GameRooms.Values.OfType<ClassicGameRoom>().ToArray();
                }

                MaintenanceAdjournments = Task.WhenAll(rooms.Select(room => room.PrepareForRennetoMaintenance(
                    this,
                    () => ServerBackupAdjournment.Run(this, room, room.MatchId, forMaintenance: true))));
            }

            if (MaintenanceAdjournments != null)
            {
                await MaintenanceAdjournments;
                // A newer call arrived during the wait, and that call will apply the latest state.
                if (requestVersion != MaintenanceRequestVersion)
                {
                    return;
                }
                // Maintenance was called off during preparation. The base first gets the
                // maintenance state the rooms were prepared for, then the requested state further
                // down.
                if (!isRennetoServerInMaintenance)
                {
                    base.MaintenanceStateChanged(isMatchEnabled, isRankedMatchEnabled, isRennetoServerInMaintenance: true, rennetoServerMaintenanceStartTime);
                }
            }

            MaintenanceAdjournments = null;
            // Computed from the state before the base call: true when the server was in
            // maintenance and the new state is not.
            bool maintenanceFinished = IsRennetoServerInMaintenance && !isRennetoServerInMaintenance;
            base.MaintenanceStateChanged(isMatchEnabled, isRankedMatchEnabled, isRennetoServerInMaintenance, rennetoServerMaintenanceStartTime);
            isPreparingRennetoMaintenance = false;

            // After maintenance ends, each connected non-bot client that supports list updates
            // gets its delayed-game list refreshed in the background.
            if (maintenanceFinished && !IsLocal)
            {
                foreach (ServerPlayerInfo<ClassicOnlinePlayer> connection in ServerConnectedPlayers.Values.Where(
                    connection => connection.SupportsDgListUpdate && !OnlineBotHelper.IsBot(connection.Player.Id)))
                {
                    ServerBackupDgListTask.ExecuteInBackground(this, connection.Player.Id, afterNotificationFastPath: false);
                }
            }
        }

        internal bool IsPreparingRennetoMaintenance => isPreparingRennetoMaintenance;

        /// <summary>
        /// Gives the player's room id only for a live room adjourned for maintenance; any other
        /// room, or no room, gives null.
        /// </summary>
        protected override string GetMaintenanceAdjournedRoomId(string playerId)
        {
            ClassicGameRoom room = GetRoom(playerId) as ClassicGameRoom;
            return room is { IsAdjournedForMaintenance: true } ? room.RoomId : null;
        }

        /// <summary>
        /// Tells each room to shut down for the update. A failure in one room is logged and the
        /// loop goes on; ThreadAbortException is rethrown explicitly so it is not logged as a room
        /// failure.
        /// </summary>
        protected override void PrepareRoomsForServerUpdateShutdown()
        {
            foreach (IClassicBaseGameRoom gameRoom in GameRooms.Values)
            {
                try
                {
                    gameRoom.ServerUpdateShutdown(this);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    Logger.LogError($"SERVER UPDATE | state=room-shutdown-failed | error={exception}");
                }
            }
        }

        /// <summary>
        /// Ignores the payload: classic games always use the adult vocabulary level.
        /// </summary>
        protected override VocLevel GetVocLevel(GameSettingsPayload gameSettingsPayload)
        {
            return VocLevel.ADULT;
        }

        /// <summary>
        /// The player is wrapped in a ClassicOnlinePlayer carrying the cached Elo, or null if the
        /// player has none.
        /// </summary>
        protected override RoomPlayerInfo InstantiateRoomPlayerInfo(OnlinePlayer player, string roomId, string roomName, bool isPlayingGame,
            bool isRoomPublic, bool isRoomFullOfPlayers, bool isRoomFullOfSpecs, IEnumerable<string> persistentGamePlayerIds,
            bool isDelayedGame)
        {
            return new RoomPlayerInfo(new ClassicOnlinePlayer(player, GetPlayerElo(player.Id)), roomId, roomName, isPlayingGame, isRoomPublic, isRoomFullOfPlayers, isRoomFullOfSpecs, persistentGamePlayerIds);
        }

        /// <summary>
        /// Follows the same pattern as the switch cases: a wrong payload type or an unknown room id
        /// throws.
        /// </summary>
        protected override void TimeSettingsReceived(Message message)
        {
            if (message.Payload is ClassicTimeSettingsPayload timeSettingsPayload)
            {
                string gameRoomId = timeSettingsPayload.GameRoomId;
                if (GameRooms.TryGetValue(gameRoomId, out IClassicBaseGameRoom gameRoom))
                {
                    gameRoom.TryUpdateTimeSettings(this, message.SenderId, timeSettingsPayload.TimeSettings, timeSettingsPayload.ChronoOptions);
                }
                else
                {
                    throw new Exception("GameRooms should contain gameRoomId");
                }
            }
            else
            {
                throw new Exception("Bad ClassicTimeSettingsPayload");
            }
        }

        protected override ClassicBaseSettings GetSettingsFromSettingsPayload(ClassicBaseSettingsPayload settingsPayload)
        {
            return settingsPayload.Settings;
        }

        /// <summary>
        /// Each delayed room gets a new id; the players to invite come from the creation payload.
        /// </summary>
        private static ClassicDgGameRoom CreateClassicDgGameRoom(CreateClassicDgMatchPayload createRoomPayload)
        {
            return new ClassicDgGameRoom(DatabaseTool.GenerateSimpleUuid, createRoomPayload.GameSettings, createRoomPayload.IsJokerGame,
                createRoomPayload.OdsNum, createRoomPayload.ClassicDgSettings, createRoomPayload.PlayersToInvite);
        }

        protected override IClassicBaseGameRoom CreateGameRoom(CreateClassicRoomPayload createRoomPayload, string roomName)
        {
            return new ClassicGameRoom(DatabaseTool.GenerateSimpleUuid, roomName, createRoomPayload.GameSettings, createRoomPayload.IsJokerGame,
                createRoomPayload.OdsNum, createRoomPayload.TimeSettings, createRoomPayload.ChronoOptions, createRoomPayload.ClassicSettings,
                IsLocal);
        }

        /// <summary>
        /// Non-licensed players have no ranking, category or club, only the cached Elo if there is
        /// one.
        /// </summary>
        protected override void TryConnectAsNotLicencie(Socket srcSocket, string playerId, string firstName, string lastName, string deviceId,
            string firebaseToken, bool forceConnection = false)
        {
            ClassicOnlinePlayer player = new ClassicOnlinePlayer(firstName, lastName, playerId, null, null, null, GetPlayerElo(playerId));
            RetrievePlayerSuccess(srcSocket, player, deviceId, firebaseToken, forceConnection);
        }

        /// <summary>
        /// Folder shared by notification_tokens.db, last_connection_timestamp.db and
        /// maintenance.txt.
        /// </summary>
        private static string GetServerDbFilesFolder
        {
            get
            {
                return Path.Combine(FileTool.BaseAppDataSystemFolder, "server");
            }
        }

        public static string GetServerMaintenanceTextFilePath => Path.Combine(GetServerDbFilesFolder, "maintenance.txt");
        /// <summary>
        /// Backup is switched off for as long as the server reports maintenance;
        /// MaintenanceStateChanged relies on this to detect the start of a maintenance.
        /// </summary>
        public override bool EnableRennetoServerBackup => !IsRennetoServerInMaintenance;


        /// <summary>
        /// Chooses one of four connection paths. Bots connect at once with an empty DG list. A
        /// non-local client that supports list updates, was opened from a notification for a match
        /// and has no live match to resume takes the fast path. Other such clients connect at once
        /// while their list loads in the background. Local servers and older clients hand the whole
        /// connection to ServerBackupDgListTask.Execute.
        /// </summary>
        protected override void TryConnectPlayer(Socket srcSocket, ClassicOnlinePlayer player, string licenseNumber,
            string liveMatchInProgressRoomId, int? pendingNotificationMatchId, bool supportsDgListUpdate)
        {
            if (OnlineBotHelper.IsBot(licenseNumber))
            {
                DgListRetrieved(srcSocket, player, licenseNumber, new List<IRetrievedBaseClassicMatchInfo>(), null);
                return;
            }

            // The pattern "is > 0" is false for null, so a missing match id skips the fast path.
            if (!IsLocal && supportsDgListUpdate
                         && pendingNotificationMatchId is > 0
                         && string.IsNullOrEmpty(liveMatchInProgressRoomId))
            {
                ConnectNotificationFastPath(srcSocket, player, licenseNumber, pendingNotificationMatchId.Value);
                return;
            }

            if (!IsLocal && supportsDgListUpdate)
            {
                ConnectWithDgListBackground(srcSocket, player, licenseNumber, liveMatchInProgressRoomId);
                return;
            }

            ServerBackupDgListTask.Execute(srcSocket, this, player, licenseNumber, liveMatchInProgressRoomId);
        }

        /// <summary>
        /// Connects immediately with an empty list flagged as loading, then starts the background
        /// list retrieval for the player. Ranked matches are reported as disabled during
        /// maintenance.
        /// </summary>
        private void ConnectWithDgListBackground(Socket srcSocket, ClassicOnlinePlayer player, string licenseNumber, string liveMatchInProgressRoomId)
        {
            bool isRankedMatchEnabled = IsRankedMatchEnabled && !IsRennetoServerInMaintenance;
            Payload connectionOkPayload = new ClassicPlayerConnectionOkPayload(ConnectedPlayersList.Values.ToList(),
                new List<ClassicDgSimpleInfo>(), liveMatchInProgressRoomId, IsMatchEnabled, isRankedMatchEnabled,
                IsRennetoServerInMaintenance, MaintenanceDelayedInfoMessage, notificationFastPath: false, delayedGamesListLoading: true);

            ConnectPlayer(srcSocket, player, licenseNumber, connectionOkPayload);
            ServerBackupDgListTask.ExecuteInBackground(this, player.Id, afterNotificationFastPath: false);
        }

        /// <summary>
        /// The match prefetch starts before ConnectPlayer, so the retrieval runs while the client
        /// finishes connecting. The live-match room id is null because the caller takes this path
        /// only when none is pending.
        /// </summary>
        private void ConnectNotificationFastPath(Socket srcSocket, ClassicOnlinePlayer player, string licenseNumber, int notificationMatchId)
        {
            StartNotificationDgMatchPrefetch(player.Id, notificationMatchId);

            bool isRankedMatchEnabled = IsRankedMatchEnabled && !IsRennetoServerInMaintenance;
            Payload connectionOkPayload = new ClassicPlayerConnectionOkPayload(ConnectedPlayersList.Values.ToList(),
                new List<ClassicDgSimpleInfo>(), null, IsMatchEnabled, isRankedMatchEnabled,
                IsRennetoServerInMaintenance, MaintenanceDelayedInfoMessage, notificationFastPath: true, delayedGamesListLoading: true);

            ConnectPlayer(srcSocket, player, licenseNumber, connectionOkPayload);
            ServerBackupDgListTask.ExecuteInBackground(this, player.Id, afterNotificationFastPath: true);
        }

        /// <summary>
        /// Starts retrieving a delayed match from backup on the thread pool and stores it under the
        /// player:match key for the join request expected next. If a loaded room already holds the
        /// match, any older prefetch for the key is dropped and nothing is fetched.
        /// </summary>
        private void StartNotificationDgMatchPrefetch(string playerId, int matchId)
        {
            if (GameRooms.Values.Any(room => room.MatchId == matchId))
            {
                TakeNotificationDgMatchPrefetch(playerId, matchId);
                return;
            }

            string key = GetDgMatchRetrievalPerformanceKey(playerId, matchId);
            NotificationDgMatchPrefetch prefetch = new NotificationDgMatchPrefetch(matchId);
            prefetch.Mark("renneto_match_retrieval_started");
            // Task.Run with an async delegate returns the inner task, so RetrievalTask completes
            // when the retrieval itself does.
            prefetch.RetrievalTask = Task.Run(() => ServerBackupRetrieveDgMatchTask.Retrieve(this, matchId));

            // AddOrUpdate replaces an older prefetch under the same key, so the newest
            // connection's retrieval is the one reused.
            NotificationDgMatchPrefetches.AddOrUpdate(key, prefetch, (_, _) => prefetch);
            // The expiry task is not awaited and runs on its own.
            _ = RemoveNotificationDgMatchPrefetchAfterLifetime(key, prefetch);
            // The continuation only records the outcome; a faulted task is still handed out if a
            // join takes it.
            prefetch.RetrievalTask.ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    Logger.Log("Notification delayed-match prefetch error: " + task.Exception);
                    prefetch.Mark("renneto_match_retrieval_faulted");
                }
                else if (task.IsCanceled)
                {
                    prefetch.Mark("renneto_match_retrieval_canceled");
                }
                else
                {
                    prefetch.Mark("renneto_match_retrieval_completed");
                }
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        /// TryRemove makes each prefetch usable once: the first join takes it and later calls get
        /// null.
        /// </summary>
        private Task<Pair<string, IRetrievedBaseClassicMatchInfo>> TakeNotificationDgMatchPrefetch(string playerId, int matchId)
        {
            string key = GetDgMatchRetrievalPerformanceKey(playerId, matchId);
            if (NotificationDgMatchPrefetches.TryRemove(key, out NotificationDgMatchPrefetch prefetch))
            {
                prefetch.Mark("join_request_consumed_prefetch");
                return prefetch.RetrievalTask;
            }

            return null;
        }

        /// <summary>
        /// Once the lifetime has passed, removes the entry only if the key still maps to this same
        /// prefetch, so an older timer never drops a newer prefetch stored under the same key.
        /// </summary>
        private async Task RemoveNotificationDgMatchPrefetchAfterLifetime(string key, NotificationDgMatchPrefetch prefetch)
        {
            await Task.Delay(TimeSpan.FromSeconds(NOTIFICATION_DG_MATCH_PREFETCH_LIFETIME_SECONDS));
            if (NotificationDgMatchPrefetches.TryGetValue(key, out NotificationDgMatchPrefetch storedPrefetch) && ReferenceEquals(storedPrefetch, prefetch))
            {
                NotificationDgMatchPrefetches.TryRemove(key, out _);
                prefetch.Mark("expired_without_join_request");
            }
        }

        /// <summary>
        /// Completes a connection once the DG list is known. It builds an enriched summary for each
        /// match, registers the player's chat matches and connects with the full list. A null list
        /// is passed on as null, not as an empty list.
        /// </summary>
        public void DgListRetrieved(Socket srcSocket, ClassicOnlinePlayer player, string licenseNumber,
            IEnumerable<IRetrievedBaseClassicMatchInfo> dgList, string liveMatchInProgressRoomId)
        {
            MarkPlayerConnectionPerformance(srcSocket, "delayed_games_retrieval_completed");
            Logger.Log("DG list retrieving success");
            IEnumerable<ClassicDgSimpleInfo> playerDgList = dgList == null
                ? null
                : dgList.Select(CreateDgSummary).ToList();
            if (playerDgList != null)
            {
                RegisterTchatReadMatches(player.Id, playerDgList);
            }

            bool isRankedMatchEnabled = IsRankedMatchEnabled && !IsRennetoServerInMaintenance;
            Payload connectionOkPayload = new ClassicPlayerConnectionOkPayload(ConnectedPlayersList.Values.ToList(), playerDgList, liveMatchInProgressRoomId,
                IsMatchEnabled, isRankedMatchEnabled, IsRennetoServerInMaintenance, MaintenanceDelayedInfoMessage);

            ConnectPlayer(srcSocket, player, licenseNumber, connectionOkPayload);
        }

        /// <summary>
        /// Records chat read times sent by the client. Nothing happens for local servers, a missing
        /// or stale socket, a client without chat updates, a chat match list not yet registered, or
        /// a null read map. Only reads for matches the player is registered in, or for a loaded
        /// room containing the player, are kept, and those matches are registered. Example: reads
        /// for matches 12 and 99, where only 12 is known, keep 12 alone.
        /// </summary>
        private void SyncTchatReads(Socket socket, string playerId, DgTchatReadSyncPayload request)
        {
            if (IsLocal || socket == null || !ServerConnectedPlayers.TryGetValue(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> connection)
                        || socket != connection.Socket || !connection.SupportsTchatUpdates || !connection.TchatReadListReady
                        || request.Reads == null)
            {
                return;
            }

            Dictionary<int, DateTime> reads = new Dictionary<int, DateTime>();
            foreach (KeyValuePair<int, DateTime> entry in request.Reads)
            {
                if (connection.TchatReadMatches.ContainsKey(entry.Key)
                    || GameRooms.Values.Any(room => room.MatchId == entry.Key && room.RoomPlayerIds.Contains(playerId)))
                {
                    connection.TchatReadMatches[entry.Key] = true;
                    reads[entry.Key] = entry.Value;
                }
            }

            // An initializing sync covers every registered match, even those with no read in this
            // request; a normal sync covers only the accepted reads.
            int[] matches = request.Initialize ? connection.TchatReadMatches.Keys.ToArray() : reads.Keys.ToArray();
            TaskTool.RunTaskAsync(
                () => TchatReadsStore.SyncAsync(playerId, connection.TchatReadActivation, reads, matches, request.Initialize),
                "Sync tchat reads",
                (error, state) =>
                {
                    if (error != null)
                    {
                        Logger.Log("Error synchronizing tchat reads: " + error);
                        return;
                    }

                    // The reply goes out only if the same connection object is still registered,
                    // so a reconnected client does not get state computed for its old session.
                    if (ServerConnectedPlayers.TryGetValue(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> current)
                        && ReferenceEquals(current, connection))
                    {
                        AddMessageToQueue(connection.Socket,
                            new Message(MessageType.DG_TCHAT_READ_STATE, Id, state), playerId);
                    }
                });
        }

        /// <summary>
        /// Registers only the matches that list the player, then marks the list ready, which
        /// SyncTchatReads requires before it accepts reads. Does nothing for a player who is no
        /// longer connected.
        /// </summary>
        private void RegisterTchatReadMatches(string playerId, IEnumerable<ClassicDgSimpleInfo> summaries)
        {
            if (ServerConnectedPlayers.TryGetValue(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> connection))
            {
                foreach (ClassicDgSimpleInfo summary in summaries)
                {
                    if (summary.Players.Contains(playerId))
                    {
                        connection.TchatReadMatches[summary.MatchId] = true;
                    }
                }

                connection.TchatReadListReady = true;
            }
        }

        private static ClassicDgSimpleInfo CreateDgSummary(IRetrievedBaseClassicMatchInfo match)
        {
            ClassicDgSimpleInfo summary = new ClassicDgSimpleInfo(match);
            TchatLastMessagesStore.Enrich(summary);
            return summary;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a local server always returns true; otherwise a
        /// connected client must support chat updates.
        /// </summary>
        public bool SupportsPreciseTchatHistory(string playerId)
        {
            return IsLocal || ServerConnectedPlayers.TryGetValue(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> connection) && connection.SupportsTchatUpdates;
        }

        /// <summary>
        /// Tells match participants about a new chat message, leaving out the sender and the
        /// players present in the room. Local servers and match ids of 0 or below are skipped. For
        /// each connected participant with chat updates, the unread mark is stored without waiting
        /// (a failure is only logged) and a DG_TCHAT_UPDATE is queued.
        /// </summary>
        public void NotifyDgTchat(int matchId, string senderId, DateTime timestamp, IEnumerable<string> participants,
            IEnumerable<string> roomPlayers)
        {
            if (IsLocal || matchId <= 0)
            {
                return;
            }

            foreach (string playerId in participants.Where(id => id != senderId && !roomPlayers.Contains(id)))
            {
                if (ServerConnectedPlayers.TryGetValue(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> connection) && connection.SupportsTchatUpdates)
                {
                    TchatReadsStore.ObserveUnreadAsync(playerId, matchId, timestamp).ContinueWith(task =>
                    {
                        if (task.IsFaulted)
                        {
                            Logger.Log("Error preserving unread tchat notification: " + task.Exception);
                        }
                    }, TaskScheduler.Default);
                    AddMessageToQueue(connection.Socket,
                        new Message(MessageType.DG_TCHAT_UPDATE, Id,
                            new DgTchatUpdatePayload{MatchId = matchId, SenderId = senderId, Timestamp = timestamp}), playerId);
                }
            }
        }

        /// <summary>
        /// Null when no maintenance start is scheduled. Otherwise the start time is formatted as
        /// dd/MM/yyyy HH:mm:ss, the space between date and time becomes " à ", and the result is
        /// wrapped in // markers, the same markers MatchRetrievingFailed puts around its error
        /// text.
        /// </summary>
        private string MaintenanceDelayedInfoMessage
        {
            get
            {
                if (!RennetoServerMaintenanceStartTime.HasValue)
                {
                    return null;
                }

                return
                    "Une maintenance d'une durée indéterminée est prévue le //" +
                    RennetoServerMaintenanceStartTime.Value.ToString("dd/MM/yyyy HH:mm:ss").Replace(" ", " à ") + "//.\n\n" +
                    "Les parties en ligne (en direct ou en différé) sont indisponibles pendant la maintenance.";
            }
        }

        /// <summary>
        /// The player still connects, with an empty list flagged as unavailable, so a backup error
        /// does not block the connection.
        /// </summary>
        public void DgListRetrievingFailed(Socket srcSocket, ClassicOnlinePlayer player, string licenseNumber, string errorMessage, string liveMatchInProgressRoomId)
        {
            MarkPlayerConnectionPerformance(srcSocket, "delayed_games_retrieval_failed");
            Logger.Log("Dg list retrieving failed: " + errorMessage);

            bool isRankedMatchEnabled = IsRankedMatchEnabled && !IsRennetoServerInMaintenance;
            Payload connectionOkPayload = new ClassicPlayerConnectionOkPayload(ConnectedPlayersList.Values.ToList(), new List<ClassicDgSimpleInfo>(), liveMatchInProgressRoomId,
                IsMatchEnabled, isRankedMatchEnabled, IsRennetoServerInMaintenance, MaintenanceDelayedInfoMessage)
            {
                DelayedGamesListUnavailable = true
            };

            ConnectPlayer(srcSocket, player, licenseNumber, connectionOkPayload);
        }

        /// <summary>
        /// Sends the background-loaded DG list to a player who is still connected. Summaries are
        /// built at once, possibly before the chat history import is ready. If the import is still
        /// pending, a continuation later resends each match's last chat messages from other players
        /// as DG_TCHAT_UPDATE. It does so only when the import succeeded, the server is not in
        /// maintenance, and the same connection with chat support is still current.
        /// </summary>
        public void DgListBackgroundRetrieved(string playerId, IEnumerable<IRetrievedBaseClassicMatchInfo> dgList)
        {
            Logger.Log("DG list background retrieving success");
            if (!ServerConnectedPlayers.TryGetValue(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> connection))
            {
                return;
            }

            Task importPreparation = TchatLastMessagesStore.PrepareAsync();
            // Any status other than RanToCompletion, faulted included, counts as pending; a
            // faulted import ends with an error in the continuation and sends nothing.
            bool queuedImport = importPreparation.Status != TaskStatus.RanToCompletion;
            List<IRetrievedBaseClassicMatchInfo> matches = dgList.ToList();
            List<ClassicDgSimpleInfo> playerDgList = matches.Select(CreateDgSummary).ToList();
            RegisterTchatReadMatches(playerId, playerDgList);
            TrySendMessage(playerId,
                new Message(MessageType.DG_LIST_UPDATE, Id, new DgListUpdatePayload(playerDgList)));

            if (queuedImport)
            {
                TaskTool.RunTaskAsync(async () =>
                {
                    await importPreparation.ConfigureAwait(false);
                    return true;
                }, "DG tchat history import", (error, _) =>
                {
                    if (error == null && !IsRennetoServerInMaintenance)
                    {
                        if (ServerConnectedPlayers.TryGetValue(playerId, out ServerPlayerInfo<ClassicOnlinePlayer> current)
                            && ReferenceEquals(current, connection) && current.SupportsTchatUpdates)
                        {
                            // Summaries are rebuilt here, after the import, instead of reusing
                            // those sent earlier.
                            foreach (ClassicDgSimpleInfo info in matches.Select(CreateDgSummary))
                            {
                                if (info.TchatLastMessages == null)
                                {
                                    continue;
                                }

                                foreach (KeyValuePair<string, DateTime> entry in info.TchatLastMessages.Where(
                                             entry => entry.Key != playerId && info.Players.Contains(entry.Key)))
                                {
                                    TrySendMessage(playerId,
                                        new Message(MessageType.DG_TCHAT_UPDATE, Id,
                                            new DgTchatUpdatePayload
                                            {
                                                MatchId = info.MatchId, SenderId = entry.Key, Timestamp = entry.Value
                                            }));
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Sends an empty list flagged as unavailable, so the client gets an answer instead of
        /// nothing.
        /// </summary>
        public void DgListBackgroundRetrievingFailed(string playerId, string errorMessage)
        {
            Logger.Log("DG list background retrieving failed for " + playerId + ": " + errorMessage);
            TrySendMessage(playerId, new Message(MessageType.DG_LIST_UPDATE, Id,
                new DgListUpdatePayload(new List<ClassicDgSimpleInfo>()) { Unavailable = true }));
        }

        /// <summary>
        /// Finds players seen within the last 45 days whose first or last name starts with the
        /// search text, ignoring case and diacritics; the requester is left out. A blank search, a
        /// missing folder or an error gives an empty or partial list. Example: "Bér" becomes "ber"
        /// and matches names starting "Ber", "bér" or "BÉR".
        /// </summary>
        private IEnumerable<SimpleEloPlayer> GetRecentPlayersListFromSearchString(string requestSearchString, string requesterId)
        {
            List<SimpleEloPlayer> foundPlayers = new List<SimpleEloPlayer>();

            if (string.IsNullOrWhiteSpace(requestSearchString))
            {
                return foundPlayers; // Empty
            }

            string normalizedSearchString = TextTool.RemoveDiacritics(requestSearchString).ToLowerInvariant();
            try
            {
                string serverDbFilesFolder = GetServerDbFilesFolder;
                if (FileTool.DoesFolderExist(serverDbFilesFolder))
                {
                    // LastConnectionTimestampLock also guards the writes in
                    // TryLogLastConnectionTimestamp, so the table is not read in the middle of an
                    // update.
                    lock (LastConnectionTimestampLock)
                    {
                        SqliteConnection lastDateTimeDb = DatabaseTool.OpenDb(Path.Combine(serverDbFilesFolder,
                            "last_connection_timestamp.db"), false);
                        List<LastConnectionTimestamp> lastConnections = SqliteHelper.Table<LastConnectionTimestamp>(lastDateTimeDb);
                        try
                        {
                            foreach (LastConnectionTimestamp lastConnection in lastConnections)
                            {
                                if (!lastConnection.LicenseNumber.Equals(requesterId) && HasPlayerBeenRecentlyConnected(lastConnection))
                                {
                                    if (MatchesNamePrefix(lastConnection.LastName, normalizedSearchString)
                                        || MatchesNamePrefix(lastConnection.FirstName, normalizedSearchString))
                                    {
                                        foundPlayers.Add(new SimpleEloPlayer(lastConnection.LicenseNumber, lastConnection.LastName,
                                            lastConnection.FirstName, GetPlayerElo(lastConnection.LicenseNumber)));
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Log("GetRecentPlayersListFromStartLetters ERROR: " + e);
                        }
                        finally
                        {
                            DatabaseTool.CloseReadOnlyDatabase(lastDateTimeDb);
                        }
                    }
                }
                else
                {
                    Logger.Log("Folder " + serverDbFilesFolder + " does not exist");
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error while retrieving players from letters \"" + requestSearchString + "\":" + e);
            }

            return foundPlayers;
        }

        /// <summary>
        /// Both strings are normalized the same way before an ordinal prefix test; a blank name
        /// never matches.
        /// </summary>
        private static bool MatchesNamePrefix(string name, string normalizedSearch)
        {
            return !string.IsNullOrWhiteSpace(name)
                   && TextTool.RemoveDiacritics(name).ToLowerInvariant().StartsWith(normalizedSearch, StringComparison.Ordinal);
        }

        /// <summary>
        /// Stores the player's last connection with names and the current local time in yyyy-MM-dd
        /// HH:mm:ss, the format HasPlayerBeenRecentlyConnected parses, so the two must stay in
        /// sync. The row is deleted and inserted again inside one transaction, and errors are only
        /// logged.
        /// </summary>
        protected override void TryLogLastConnectionTimestamp(string playerId, string lastName, string firstName)
        {
            base.TryLogLastConnectionTimestamp(playerId, lastName, firstName);
            try
            {
                string serverDbFilesFolder = GetServerDbFilesFolder;
                if (FileTool.DoesFolderExist(serverDbFilesFolder) || FileTool.CreateDirectory(serverDbFilesFolder))
                {
                    lock (LastConnectionTimestampLock)
                    {
                        SqliteConnection dateHoursMinutesDb = null;
                        try
                        {
                            dateHoursMinutesDb = DatabaseTool.OpenServerAuxiliaryDb(Path.Combine(serverDbFilesFolder,
                                "last_connection_timestamp.db"), "last-connection-timestamp");
                            SqliteTransaction transaction = dateHoursMinutesDb.BeginTransaction();
                            if (!DatabaseTool.DoesTableExist(dateHoursMinutesDb, "last_connection_timestamp"))
                            {
                                SqliteHelper.CreateTable<LastConnectionTimestamp>(dateHoursMinutesDb);
                            }
                            else
                            {
                                SqliteHelper.Delete<LastConnectionTimestamp>(dateHoursMinutesDb, playerId);
                            }

                            SqliteHelper.Insert(dateHoursMinutesDb,
                                new LastConnectionTimestamp(playerId, lastName, firstName,
                                    DateTools.DateToString(DateTime.Now, "yyyy-MM-dd HH:mm:ss")));

                            transaction.Commit();
                        }
                        finally
                        {
                            if (dateHoursMinutesDb != null)
                            {
                                DatabaseTool.CloseReadOnlyDatabase(dateHoursMinutesDb);
                            }
                        }
                    }
                }
                else
                {
                    Logger.Log("Folder " + serverDbFilesFolder + " can't be created");
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error while logging last " + playerId + " connection timestamp: " + e);
            }
        }

        /// <summary>
        /// True only when a record exists and is at most 45 days old; a missing folder, table or
        /// record, or any error, gives false. The return inside try still runs the finally, so the
        /// database is closed on every path.
        /// </summary>
        private bool HasPlayerBeenRecentlyConnected(string playerId)
        {
            string serverDbFilesFolder = GetServerDbFilesFolder;
            try
            {
                if (FileTool.DoesFolderExist(serverDbFilesFolder))
                {
                    lock (LastConnectionTimestampLock)
                    {
                        SqliteConnection lastDateTimeDb =
                            DatabaseTool.OpenDb(Path.Combine(serverDbFilesFolder, "last_connection_timestamp.db"), false);

                        try
                        {
                            if (DatabaseTool.DoesTableExist(lastDateTimeDb, "last_connection_timestamp"))
                            {
                                var lastTimestamp = SqliteHelper.Find<LastConnectionTimestamp>(lastDateTimeDb, playerId);
                                return HasPlayerBeenRecentlyConnected(lastTimestamp);
                            }
                        }
                        finally
                        {
                            DatabaseTool.CloseReadOnlyDatabase(lastDateTimeDb);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error while checking last " + playerId + " connection timestamp: " + e);
            }

            return false;
        }

        /// <summary>
        /// Returns the stored first and last name for the id, or null when the folder or table is
        /// missing or an error occurs. When Find returns null, the property access throws, the
        /// catch logs it, and null is returned.
        /// </summary>
        private Pair<string, string> GetRecentlyConnectedPlayerInfo(string playerId)
        {
            string serverDbFilesFolder = GetServerDbFilesFolder;
            try
            {
                if (FileTool.DoesFolderExist(serverDbFilesFolder))
                {
                    lock (LastConnectionTimestampLock)
                    {
                        SqliteConnection lastDateTimeDb =
                            DatabaseTool.OpenDb(Path.Combine(serverDbFilesFolder, "last_connection_timestamp.db"), false);

                        try
                        {
                            if (DatabaseTool.DoesTableExist(lastDateTimeDb, "last_connection_timestamp"))
                            {
                                var lastTimestamp = SqliteHelper.Find<LastConnectionTimestamp>(lastDateTimeDb, playerId);
                                return new Pair<string, string>(lastTimestamp.FirstName, lastTimestamp.LastName);
                            }
                        }
                        finally
                        {
                            DatabaseTool.CloseReadOnlyDatabase(lastDateTimeDb);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("Error while checking last " + playerId + " connection timestamp: " + e);
            }

            return null;
        }

        /// <summary>
        /// Compares fractional days in local time: exactly 45.0 days passes and 45.1 does not; a
        /// null record fails.
        /// </summary>
        private static bool HasPlayerBeenRecentlyConnected(LastConnectionTimestamp timestamp)
        {
            if (timestamp != null)
            {
                DateTime lastOnlineConnection = DateTools.ConvertToDateTime(timestamp.Timestamp, "yyyy-MM-dd HH:mm:ss");
                double daysDelta = (DateTime.Now - lastOnlineConnection).TotalDays;

                return daysDelta <= 45;
            }

            return false;
        }

        protected override ClassicOnlinePlayer InstantiateLicenciePlayer(TournamentPlayer player)
        {
            return new ClassicOnlinePlayer(player.FirstName, player.LastName, player.LicenseNumber, player.Ranking, player.Category, player.Club, GetPlayerElo(player.LicenseNumber));
        }

        protected override ClassicOnlinePlayer InstantiateNotLicenciePlayer(string playerId, string firstName, string lastName)
        {
            return new ClassicOnlinePlayer(firstName, lastName, playerId, null, null, null, GetPlayerElo(playerId));
        }

        protected override ClassicOnlinePlayer InstantiateBotPlayer(string botId)
        {
            return ClassicOnlinePlayer.InstantiateBotPlayer(OnlineBotHelper.GetBotName(botId), botId, GetPlayerElo(botId));
        }

        protected override ClassicOnlinePlayer InstantiateUnidentifiedLocalPlayer()
        {
            return ClassicOnlinePlayer.InstantiateUnidentifiedLocalPlayer();
        }

        protected override Payload CreateRoomPlayerInfosPayload(List<RoomPlayerInfo> roomPlayerInfos)
        {
            return new RoomPlayerInfosPayload(roomPlayerInfos);
        }

        /// <summary>
        /// Covers the case where the base finds no player. A non-licensee gets a placeholder named
        /// "N" "L" with no Elo; a licensee is read from the licensee database.
        /// </summary>
        public override IOnlinePlayer GetOnlinePlayerFromId(string playerId)
        {
            ClassicOnlinePlayer ret = (ClassicOnlinePlayer)base.GetOnlinePlayerFromId(playerId);
            if (ret == null)
            {
                if (!OnlinePlayer.IsPlayerLicencie(playerId))
                {
                    return new ClassicOnlinePlayer("N", "L", playerId, null, null, null, null);
                }

                ret = DatabaseTool.GetPlayerFromLicenciesDatabase(playerId, true); // Retrieve player from Licencies.db
            }

            return ret;
        }

        /// <summary>
        /// Null when the player has no cached Elo. The lock makes the read wait while
        /// RanksRetrieved is between removing and re-adding entries.
        /// </summary>
        public override int? GetPlayerElo(string playerId)
        {
            Logger.TryLogLockInfo("PlayersRankCache 2", true);
            lock (PlayersRankCache)
            {
                Logger.TryLogLockInfo("PlayersRankCache 2", false);
                int eloPlayer;
                int? ret = PlayersRankCache.TryGetValue(playerId, out eloPlayer) ? eloPlayer : null;
                Logger.TryLogLockInfo("PlayersRankCache 2", Logger.LockState.Release);
                return ret;
            }
        }

        public void LocalMatchRetrieved(RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson> match, int botLevel, string playerId)
        {
            MatchRetrieved(match, playerId, moveToCloneRoom: false, botLevel: botLevel);
        }

        /// <summary>
        /// Restores a live match for a player. Under the connected-players lock, it refuses while
        /// maintenance is being prepared, removes the player from their room first when cloning,
        /// and creates the room. Success is reported only for a normal restore; a clone move sends
        /// nothing. On failure, a bot game's local backup is reset before the error goes out; no
        /// match id is passed, so no DG tracker is involved.
        /// </summary>
        public void MatchRetrieved(RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson> match, string playerId, bool moveToCloneRoom,
            int botLevel = 0)
        {
            string errorMessage;
            try
            {
                Logger.TryLogLockInfo("ServerConnectedPlayers 2", true);
                lock (ServerConnectedPlayers)
                {
                    Logger.TryLogLockInfo("ServerConnectedPlayers 2", false);
                    if (IsPreparingRennetoMaintenance)
                    {
                        errorMessage = RennetoMaintenancePreparationMessage;
                    }
                    else if (IsPlayerConnectedToServer(playerId, out var serverPlayerInfo))
                    {
                        if (moveToCloneRoom)
                        {
                            RemovePlayerFromGameRoom(serverPlayerInfo);
                        }

                        // CreateRetrievedBackupGame takes RetrievePlayerInfoLock while this lock
                        // is held, so the order is ServerConnectedPlayers first, then
                        // RetrievePlayerInfoLock.
                        errorMessage = CreateRetrievedBackupGame(serverPlayerInfo, match, moveToCloneRoom, botLevel);
                    }
                    else
                    {
                        errorMessage = "Vous n'êtes plus connecté(e) au serveur.";
                    }
                }

                Logger.TryLogLockInfo("ServerConnectedPlayers 2", Logger.LockState.Release);
            }
            catch (Exception e)
            {
                Logger.Log("MatchRetrieved error: " + e);
                errorMessage = e.Message;
            }

            if (errorMessage == null)
            {
                if (!moveToCloneRoom)
                {
                    Message joinBackupGameSuccessMessage = new Message(MessageType.JOIN_BACKUP_GAME_SUCCESS, Id);
                    TrySendMessage(playerId, joinBackupGameSuccessMessage);
                }
            }
            else
            {
                if (botLevel > 0)
                {
                    LocalServerBackup.ResetGame(botLevel);
                }

                MatchRetrievingFailed(errorMessage, playerId);
            }
        }

        /// <summary>
        /// Builds the room for a retrieved delayed match, marking each step on the tracker. It
        /// reports success or the error with the match id, so the tracker is closed either way.
        /// </summary>
        public void MatchDgRetrieved(RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson> match, string playerId)
        {
            MarkDgMatchRetrievalPerformance(playerId, match.MatchId, "renneto_match_retrieval_completed");
            MarkDgMatchRetrievalPerformance(playerId, match.MatchId, "room_creation_started");
            string errorMessage = CreateRetrievedBackupDgGame(playerId, match);
            MarkDgMatchRetrievalPerformance(playerId, match.MatchId, "room_creation_completed");
            if (errorMessage == null)
            {
                Message joinBackupGameSuccessMessage = new Message(MessageType.JOIN_BACKUP_GAME_SUCCESS, Id);
                TrySendMessage(playerId, joinBackupGameSuccessMessage);
                CompleteDgMatchRetrievalPerformance(playerId, match.MatchId, "backup_game_success_queued");
            }
            else
            {
                MatchRetrievingFailed(errorMessage, playerId, match.MatchId);
            }
        }

        /// <summary>
        /// Puts the error between // markers inside a fixed message; the tracker is closed only
        /// when a match id is given.
        /// </summary>
        public void MatchRetrievingFailed(string errorMessage, string playerId, int? matchId = null)
        {
            string message = "Une erreur est survenue lors de la récupération du match : //" + errorMessage + "//";
            Message joinBackupGameFailedMessage = new Message(MessageType.JOIN_BACKUP_GAME_FAILED, Id,
                ErrorMessagePayload.Build(message));
            TrySendMessage(playerId, joinBackupGameFailedMessage);
            if (matchId.HasValue)
            {
                CompleteDgMatchRetrievalPerformance(playerId, matchId.Value, "match_retrieval_failed_response_queued");
            }
        }

        /// <summary>
        /// Only marks the step; the tracker stays open until a completion call removes it.
        /// </summary>
        public void DgMatchRetrievalFailedBeforeRoomCreation(string playerId, int matchId)
        {
            MarkDgMatchRetrievalPerformance(playerId, matchId, "renneto_match_retrieval_failed");
        }

        /// <summary>
        /// Nothing is tracked on local servers. Any previous tracker for the same player and match
        /// is replaced; if another thread adds one between the removal and TryAdd, this new tracker
        /// is dropped without a mark.
        /// </summary>
        private void BeginDgMatchRetrievalPerformance(string playerId, int matchId)
        {
            if (IsLocal)
            {
                return;
            }

            string key = GetDgMatchRetrievalPerformanceKey(playerId, matchId);
            DgMatchRetrievalPerformances.TryRemove(key, out _);
            DgMatchRetrievalPerformance performance = new DgMatchRetrievalPerformance(matchId);
            if (DgMatchRetrievalPerformances.TryAdd(key, performance))
            {
                performance.Mark("request_received");
            }
        }

        private void MarkDgMatchRetrievalPerformance(string playerId, int matchId, string step)
        {
            if (!IsLocal && DgMatchRetrievalPerformances.TryGetValue(GetDgMatchRetrievalPerformanceKey(playerId, matchId), out DgMatchRetrievalPerformance performance))
            {
                performance.Mark(step);
            }
        }

        /// <summary>
        /// No IsLocal check is needed here: nothing is ever added on a local server, so the removal
        /// simply fails.
        /// </summary>
        private void CompleteDgMatchRetrievalPerformance(string playerId, int matchId, string step)
        {
            if (DgMatchRetrievalPerformances.TryRemove(GetDgMatchRetrievalPerformanceKey(playerId, matchId), out DgMatchRetrievalPerformance performance))
            {
                performance.Mark(step);
            }
        }

        /// <summary>
        /// Key shared by trackers and prefetches; player "p1" and match 42 give "p1:42".
        /// </summary>
        private static string GetDgMatchRetrievalPerformanceKey(string playerId, int matchId)
        {
            return playerId + ":" + matchId;
        }

        /// <summary>
        /// Builds and loads a live room from a retrieved match and attaches the player. Bot games
        /// use the bot room name, and a clone adds " (clone)" to the saved name; a name already
        /// used by another room is replaced by an unused random one. The room is loaded under
        /// RetrievePlayerInfoLock. Errors from loading or creation become the returned message, and
        /// in bot games the bot joins after success.
        /// </summary>
        private string CreateRetrievedBackupGame(ServerPlayerInfo<ClassicOnlinePlayer> playerInfo,
            RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson> match, bool moveToCloneRoom, int botLevel)
        {
            string roomName = botLevel > 0
                ? OnlineBotHelper.GetBotRoomName(isLocal: true, botLevel)
                : match.MatchSettings.RoomName + (moveToCloneRoom ? " (clone)" : "");
            string errorMessage;
            try
            {
                foreach (IClassicBaseGameRoom existingRoom in GameRooms.Values)
                {
                    if (existingRoom.RoomName != null && existingRoom.RoomName.Equals(roomName))
                    {
                        roomName = PickRandomUnusedRoomName;
                        break;
                    }
                }

                // The first ChronoOptions value is PlayerTime minus AlertTimeFromEnd, for example
                // 1200 - 60 = 1140, in the settings' own unit.
                var chronoOptions = new ChronoOptions(match.MatchSettings.TimeSettings.PlayerTime - match.MatchSettings.TimeSettings.AlertTimeFromEnd, true, true);
                ClassicGameRoom gameRoom = new ClassicGameRoom(
                    DatabaseTool.GenerateSimpleUuid, roomName, match.GameSettingsBackup.GameSettings, match.GameSettingsBackup.IsJokerGame, match.GameSettingsBackup.OdsNum,
                    match.MatchSettings.TimeSettings,
                    chronoOptions,
                    match.MatchSettings.ClassicSettings, isLocal: false);

                Logger.TryLogLockInfo("RetrievePlayerInfoLock 2", true);
                lock (RetrievePlayerInfoLock)
                {
                    Logger.TryLogLockInfo("RetrievePlayerInfoLock 2", false);
                    try
                    {
                        errorMessage = gameRoom.LoadRoom(this, match, botLevel);
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Error: " + e);
                        // A load exception becomes a message that starts with a newline and
                        // "Erreur : ", ready to be joined to the error text shown to the user.
                        errorMessage = "\nErreur : " + e.Message;
                    }
                }

                Logger.TryLogLockInfo("RetrievePlayerInfoLock 2", Logger.LockState.Release);

                if (errorMessage == null)
                {
                    errorMessage = HandleGameRoomCreation(gameRoom, playerInfo, moveToCloneRoom);
                    if (errorMessage == null && botLevel > 0)
                    {
                        TryMakeBotJoin(OnlineUiManager, botLevel);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log("CreateRetrievedBackupGame error: " + e);
                errorMessage = e.Message;
            }

            return errorMessage;
        }

        /// <summary>
        /// Validates the saved state, builds and loads a delayed room, then attaches the player
        /// under the connected-players lock. The two locks are taken one after the other and never
        /// nested here. If the player has disconnected, an error is logged and null is returned.
        /// </summary>
        private string CreateRetrievedBackupDgGame(string playerId, RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson> match)
        {
            string errorMessage = ValidateRetrievedBackupDgGame(match);
            if (errorMessage != null)
            {
                return errorMessage;
            }

            ClassicDgGameRoom gameRoom = new ClassicDgGameRoom(
                DatabaseTool.GenerateSimpleUuid,
                match.GameSettingsBackup.GameSettings,
                match.GameSettingsBackup.IsJokerGame,
                match.GameSettingsBackup.OdsNum,
                match.MatchSettings.ClassicSettings,
                null);

            Logger.TryLogLockInfo("RetrievePlayerInfoLock 3", true);
            lock (RetrievePlayerInfoLock)
            {
                Logger.TryLogLockInfo("RetrievePlayerInfoLock 3", false);
                try
                {
                    errorMessage = gameRoom.LoadRoom(this, match, botLevel: 0);
                }
                catch (Exception e)
                {
                    Logger.Log("Error: " + e);
                    errorMessage = "\nErreur : " + e.Message;
                }
            }

            Logger.TryLogLockInfo("RetrievePlayerInfoLock 3", Logger.LockState.Release);

            if (errorMessage == null)
            {
                Logger.TryLogLockInfo("ServerConnectedPlayers 4", true);
                lock (ServerConnectedPlayers)
                {
                    Logger.TryLogLockInfo("ServerConnectedPlayers 4", false);
                    if (IsPlayerConnectedToServer(playerId, out var serverPlayerInfo))
                    {
                        errorMessage = HandleGameRoomCreation(gameRoom, serverPlayerInfo, moveToCloneRoom: false);
                    }
                    else
                    {
                        Logger.LogError("CLASSIC ERROR | Player [" + playerId + "] should be connected to server");
                    }
                }

                Logger.TryLogLockInfo("ServerConnectedPlayers 4", Logger.LockState.Release);
            }

            return errorMessage;
        }

        /// <summary>
        /// For an active match with a game context, the current round must come after every saved
        /// round. Example: with three saved rounds, RoundNum 4 passes and RoundNum 3 is rejected as
        /// inconsistent. Null rounds count as zero; other states, or a null context, are not
        /// checked.
        /// </summary>
        private static string ValidateRetrievedBackupDgGame(RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson> match)
        {
            MatchState state = match.State;
            if ((state == MatchState.IN_PROGRESS || state == MatchState.ADJOURNED || state == MatchState.WAIT_FOR_CANCEL
                 || state == MatchState.REMIND_TO_PLAY || state == MatchState.CAN_FORCE_OPP_ABANDON)
                && match.GameContext != null)
            {
                int savedRoundCount = match.GameSettingsBackup.Rounds?.Count ?? 0;
                if (match.GameContext.RoundNum <= savedRoundCount)
                {
                    return "La sauvegarde de cette partie en différé est incohérente (le tour courant a déjà été enregistré).";
                }
            }

            return null;
        }

        /// <summary>
        /// Static: reports the failure in a modal and in the log, with no connection involved.
        /// </summary>
        public static void RetrieveRanksFailed(string errorMessage)
        {
            ModalsManager.StaticDisplayAskModal("Problème lors de la récupération du ELO des joueur(se)s.\n" + errorMessage, true, false, false, null);
            Logger.Log("ERROR: RetrieveRanksFailed. Message : " + errorMessage);
        }

        /// <summary>
        /// Merges new Elo values into the cache and marks the sorted ranking as out of date. With
        /// reset the whole cache is cleared before adding; otherwise only the incoming players are
        /// removed first, so each ends up with its new value. A null map means the update failed
        /// and nothing changes. Connected players are updated after the lock is released.
        /// </summary>
        public void RanksRetrieved(Dictionary<string, int> playersElo, bool reset = false)
        {
            if (playersElo == null)
            {
                // An update of the players' rank failed
                return;
            }

            Logger.TryLogLockInfo("PlayersRankCache 3", true);
            lock (PlayersRankCache)
            {
                Logger.TryLogLockInfo("PlayersRankCache 3", false);
                SortedPlayersRankingUpToDate = false;

                if (reset)
                {
                    PlayersRankCache.Clear();
                }
                else
                {
                    foreach (string licensee in playersElo.Keys)
                    {
                        if (PlayersRankCache.ContainsKey(licensee) && !PlayersRankCache.TryRemove(licensee, out _))
                        {
                            Logger.Log("Player's rank of " + licensee + " was not removed from PlayersRankCache");
                        }
                    }
                }

                foreach (var keyValuePair in playersElo)
                {
                    if (!PlayersRankCache.TryAdd(keyValuePair.Key, keyValuePair.Value))
                    {
                        Logger.Log("Player's rank of " + keyValuePair.Key + " was not added to PlayersRankCache");
                    }
                }
            }

            Logger.TryLogLockInfo("PlayersRankCache 3", Logger.LockState.Release);

            UpdateConnectedPlayersEloRank(playersElo);
        }

        /// <summary>
        /// Only connected players whose Elo actually changed are updated and collected. Every room
        /// then receives the collection, even when it is empty.
        /// </summary>
        private void UpdateConnectedPlayersEloRank(Dictionary<string, int> playersElo)
        {
            // Finding players connected
            var connectedPlayersWithNewElo = new Dictionary<string, int>();
            foreach ((string playerId, int elo) in playersElo)
            {
                if (IsPlayerConnectedToServer(playerId, out var connectedPlayerInfo))
                {
                    // The player's rank has changed, it's then re-stored in the player's object, and the new rank is added for update message
                    if (connectedPlayerInfo.Player.Elo != elo)
                    {
                        connectedPlayerInfo.Player.Elo = elo;
                        connectedPlayersWithNewElo.Add(playerId, elo);
                    }
                }
            }

            // Sending message to update connected player
            // Only sent to users in a game room (or finding a game room)
            foreach (IClassicBaseGameRoom gameRoom in GameRooms.Values)
            {
                gameRoom.TryUpdatePlayersElo(this, connectedPlayersWithNewElo);
            }
        }

        /// <summary>
        /// Marks a loaded delayed room as accepted and sends one INVITATION_DG_ACCEPTED to
        /// whichever of the two players are connected. Nothing is sent if both are offline.
        /// </summary>
        public void DgGameAccepted(int matchId, string inviterPlayerId, string invitedPlayerId, Dictionary<string, int> playersRank)
        {
            if (playersRank != null)
            {
                // To ensure that player won't appear twice in partial ranking (see ServerBackup#ServerBackupRetrieveRanksTask)
                RanksRetrieved(playersRank, reset: false);
            }

            ((ClassicDgGameRoom)GetDgRoomFromMatchId(matchId))?.DgGameAccepted();

            List<string> acceptedRoomsPlayersId = new List<string>();
            if (IsPlayerConnectedToServer(invitedPlayerId, out _))
            {
                acceptedRoomsPlayersId.Add(invitedPlayerId);
            }

            if (IsPlayerConnectedToServer(inviterPlayerId, out _))
            {
                acceptedRoomsPlayersId.Add(inviterPlayerId);
            }

            if (acceptedRoomsPlayersId.Any())
            {
                SendInvitationDgAcceptedMessage(matchId, acceptedRoomsPlayersId);
            }
        }

        /// <summary>
        /// Only delayed rooms match, so a live room restored for the same match id is never
        /// returned.
        /// </summary>
        private IClassicBaseGameRoom GetDgRoomFromMatchId(int matchId)
        {
            return GameRooms.Values.FirstOrDefault(room => room is ClassicDgGameRoom && room.MatchId == matchId);
        }

        public void DgGameAcceptProblem(string playerId, string action, string errorMessage)
        {
            Message acceptDgErrorMessage = new Message(MessageType.ACCEPT_DG_ERROR, Id,
                ErrorMessagePayload.Build("Problème lors de l'action [" + action + "] : " + errorMessage));
            TrySendMessage(playerId, acceptDgErrorMessage);
        }

        public void DgInvitationDeclined(int matchId, string inviterPlayerId, string invitedPlayerId)
        {
            if (IsPlayerConnectedToServer(inviterPlayerId, out _))
            {
                SendInvitationDgDeclinedMessage(matchId, inviterPlayerId, toInviter: true);
            }

            if (IsPlayerConnectedToServer(invitedPlayerId, out _))
            {
                SendInvitationDgDeclinedMessage(matchId, invitedPlayerId, toInviter: false);
            }
        }

        /// <summary>
        /// Sends BACKUP_DG_ERROR to one player; the overload below sends the same message to every
        /// player in a room.
        /// </summary>
        public void HandleDgBackupProblem(string action, string errorMessage, string playerId)
        {
            Message acceptDgErrorMessage = new Message(MessageType.BACKUP_DG_ERROR, Id,
                ErrorMessagePayload.Build("Problème lors de l'action [" + action + "] : " + errorMessage));
            TrySendMessage(playerId, acceptDgErrorMessage);
        }

        public void HandleDgBackupProblem(string action, string errorMessage, IClassicBaseGameRoom room)
        {
            Message acceptDgErrorMessage = new Message(MessageType.BACKUP_DG_ERROR, Id,
                ErrorMessagePayload.Build("Problème lors de l'action [" + action + "] : " + errorMessage));
            TrySendMessage(acceptDgErrorMessage, room.RoomPlayerIds);
        }

        public static void DgMatchCleaningFailed(DgCleaningType dgCleaningType, string errorMessage)
        {
            Logger.Log("Erreur lors du nettoyage " + DgCleaningTypeHelper.GetKey(dgCleaningType) + " des matchs.\n" + errorMessage);
        }

        /// <summary>
        /// Handles each cleaned match according to the cleaning type: a reminder, a
        /// can-force-abandon notice, or, for any other type, cancelling the match.
        /// </summary>
        public void DgMatchsCleaned(DgCleaningType dgCleaningType, CleanedDgMatchsResponse result)
        {
            foreach (CleanedMatch match in result.CleanedMatchs)
            {
                if (dgCleaningType == DgCleaningType.REMIND_TO_PLAY)
                {
                    RemindToPlayDg(match);
                }
                else if (dgCleaningType == DgCleaningType.CAN_FORCE_ABANDON)
                {
                    AdviseCanForceAbandonDg(match);
                }
                else
                {
                    ClassicDgGameRoom.CancelDgGame(this, match.MatchId, match.PlayersId);
                }
            }
        }

        /// <summary>
        /// Updates the state of a loaded room, sends a message to each connected player of the
        /// match, and pushes a reminder to the player who must play, naming their opponent. No push
        /// is sent when the opponent cannot be resolved.
        /// </summary>
        private void RemindToPlayDg(CleanedMatch match)
        {
            (GetDgRoomFromMatchId(match.MatchId) as ClassicDgGameRoom)?.UpdateReminderState(MatchState.REMIND_TO_PLAY);

            foreach (string playerId in match.PlayersId.Where(id => IsPlayerConnectedToServer(id, out _)))
            {
                // Playing player requested to remind their opponent to play their DG, notification sent to them
                SendRemindToPlayDgMessage(playerId, match.MatchId);
            }

            string playerIdToPlay = match.PlayerIdToPlay;
            string playerName = match.OpponentPlayerId;
            ClassicOnlinePlayer playingPlayer = (ClassicOnlinePlayer)GetOnlinePlayerFromId(playerName);
            if (playingPlayer != null)
            {
                TrySendDgNotificationPush(DgNotificationType.REMIND_TO_PLAY, playerIdToPlay, match.MatchId, playingPlayer.CompleteName);
            }
        }

        /// <summary>
        /// Same flow as RemindToPlayDg, for the can-force-abandon state. The push is marked as the
        /// recipient's turn, and any error while building or sending it is only logged.
        /// </summary>
        private void AdviseCanForceAbandonDg(CleanedMatch match)
        {
            (GetDgRoomFromMatchId(match.MatchId) as ClassicDgGameRoom)
                ?.UpdateReminderState(MatchState.CAN_FORCE_OPP_ABANDON);

            foreach (string playerId in match.PlayersId.Where(id => IsPlayerConnectedToServer(id, out _)))
            {
                SendCanMakeOpponentAbandonDgMessage(playerId, match.MatchId);
            }


            try
            {
                string opponentPlayerId = match.OpponentPlayerId;
                string playerIdToPlay = match.PlayerIdToPlay;
                ClassicOnlinePlayer opponent = (ClassicOnlinePlayer)GetOnlinePlayerFromId(opponentPlayerId);
                TrySendDgNotificationPush(DgNotificationType.CAN_MAKE_OPP_ABANDON, playerIdToPlay, match.MatchId,
                    opponent.CompleteName, isMyTurn: true);
            }
            catch (Exception e)
            {
                Logger.Log("AdviseCanForceAbandonDg ERROR: " + e);
            }
       
        }


        // To order PlayerRank list
        private class PlayersRankComparator : IComparer<Pair<string, int>>
        {
            /// <summary>
            /// Negates the comparison to sort by descending Elo. For 1800 and 1700, CompareTo gives
            /// 1 and the result is -1, so 1800 comes first; equal Elos give 0.
            /// </summary>
            public int Compare(Pair<string, int> player1, Pair<string, int> player2)
            {
                return -player1.second.CompareTo(player2.second);
            }
        }
    }
}
