/*
 * Specializes the classic room's backup hooks so that game events are recorded either locally or
 * remotely, depending on the server's IsLocal flag. The overrides share one shape: the local
 * branch calls LocalServerBackup synchronously and returns a completed task. The remote branch
 * returns the Task from the base implementation or from a ServerBackup Run helper, so callers can
 * await it. Adjournment, contest and contest-timeout backups are asserted never to take the local
 * branch. Disconnects also adjourn the game when the last connected player leaves, and queue their
 * own backup on the room's backup handler.
 */
using TalreLia.connection.clientserver;
using Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Board;
using UnityEngine;
using ServerBackup;
using System.Linq;
using Game;


namespace ClientServer
{
    public class ClassicGameRoom : ClassicBaseGameRoom<MatchSettingsBackupJson, ClassicSettings>
    {
        public ClassicGameRoom(string roomId, string roomName, GameSettings gameSettings, bool isJokerGame, int odsNum, ClassicTimeSettings timeSettings, ChronoOptions chronoOptions, ClassicSettings settings, bool isLocal) : base(roomId, roomName, gameSettings, isJokerGame, odsNum, timeSettings, chronoOptions, settings)
        {
        }

        protected override void ShufflePlayersOrder(List<PersistentPlayerInfo<ClassicOnlinePlayer>> players)
        {
            Tools.ListTool.Shuffle(players);
        }
        
        /// <summary>
        /// Both branches receive the same room state, including players order, hand letters and
        /// letters pull. Only the remote one also gets RoomName.
        /// </summary>
        protected override Task SendBackupStartGame(ClassicServer server)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.StartGame(server, this, Settings, TimeSettings, IsJokerGame, GameSettings, OdsNum, PersistentGamePlayersInfos, PlayersOrder, PlayersHandLetters, null, GameLettersPull);
            }
            else
            {
                return ServerBackupCreateGame.Run(server, this, RoomName, Settings, TimeSettings, IsJokerGame, GameSettings, OdsNum, PersistentGamePlayersInfos, PlayersOrder, PlayersHandLetters, null, GameLettersPull);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Local backup does not take matchId; the remote branch forwards every argument to the
        /// base hook.
        /// </summary>
        protected override Task SendBackupNextRound(ClassicServer server, int matchId, int playerTurnIndex, int previousTurnPlayerIndex, HandLetters pickedHandLetters, List<char> gameLettersPull)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.NextRound(server, this, playerTurnIndex, previousTurnPlayerIndex, pickedHandLetters, gameLettersPull);
            }
            else
            {
                return base.SendBackupNextRound(server, matchId, playerTurnIndex, previousTurnPlayerIndex, pickedHandLetters, gameLettersPull);
            }
            return Task.CompletedTask;
        }

        protected override Task SendBackupEndGame(ClassicServer server, int matchId, bool isRanked, string playerId1,
            string playerId2, bool canceled)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.EndGame(server, this, canceled);
            }
            else
            {
                return base.SendBackupEndGame(server, matchId, isRanked, playerId1, playerId2, canceled);
            }

            return Task.CompletedTask;
        }

        protected override bool IsContestManual => Settings.IsContestManual;

        protected override Task ServerBackupPlayerReconnects(IServer server, int matchId, int playerIndex)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.PlayerReconnected(server, this, playerIndex);
            }
            else
            {
                return base.ServerBackupPlayerReconnects(server, matchId, playerIndex);
            }

            return Task.CompletedTask;
        }
        
        protected override Task ServerBackupSendContinueMatch(IServer server, int matchId)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.ContinueMatch(server, this);
            }
            else
            {
                return base.ServerBackupSendContinueMatch(server, matchId);
            }

            return Task.CompletedTask;
        }
        

        protected override MessageType JoinRoomSuccessMessageType => MessageType.JOIN_ROOM_SUCCESS;
        
        /// <summary>
        /// Builds the snapshot a joining client receives. A MatchId of 0 is sent as null. Hand
        /// letters and players order are copied into new collections, so the payload does not share
        /// those containers with the room.
        /// </summary>
        protected override Payload CreateJoinClassicRoomPayload(bool movedToCloneRoom, List<ClassicRoundResult> roundsResults, bool isGameEnded, string playerTurnId, IEnumerable<string> waitForPlayersNextRoundReady, Dictionary<string, ClassicSpecPlayerInfo> specPlayersInfo)
        {
            return new JoinClassicRoomPayload(RoomId, RoomName, movedToCloneRoom, Players.Values.ToList(), GameSettings, IsJokerGame, OdsNum, TimeSettings, ChronoOptions, Settings, MatchId != 0 ? MatchId : (int?)null, StartingPlayerId, CurrentPlayedRoundNum, PlayersLeftTimeMs,  PersistentGamePlayersInfos.Values.ToList(), new Dictionary<string, HandLetters>(PlayersHandLetters), roundsResults, RoundSpentTimeMs, WaitReconnectionSpentTimeMs, specPlayersInfo, AdditionalMinuteCurrentlyTriggered, IsGameAdjourned, AskingGameFutureState, isGameEnded, new List<string>(PlayersOrder), playerTurnId, waitForPlayersNextRoundReady);
        }

        /// <summary>
        /// Locally, the round result's fields are passed one by one, including both the round's own
        /// hand letters and the separate playerHandLetters argument.
        /// </summary>
        protected override Task BackupRoundEnded(IServer server, ClassicRoundResult classicRoundResult, int matchId, int playerTurnIndex, int roundNum, HandLetters playerHandLetters, bool hasTimeExpired)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.RecordRound((ClassicServer)server, this, classicRoundResult.StartDate, playerTurnIndex, roundNum, classicRoundResult.HandLetters, classicRoundResult.Word, classicRoundResult.LettersOnBoardYetIndices, classicRoundResult.SwitchedLetters, classicRoundResult.HasRoundBeenSkipped, classicRoundResult.TimeMs, playerHandLetters, hasTimeExpired, classicRoundResult.AdditionalMinuteTriggered);
            }
            else
            {
                return base.BackupRoundEnded(server, classicRoundResult, matchId, playerTurnIndex, roundNum,
                    playerHandLetters, hasTimeExpired);
            }
            return Task.CompletedTask;
        }

        protected override Task SendBackupAdjournGame(ClassicServer server)
        {
            if (server.IsLocal)
            {
                // Adjournment is only backed up remotely; reaching this on a local server trips
                // the assertion.
                AssertTool.ShouldNotBeCalled();
            }
            else
            {
                return ServerBackupAdjournment.Run(server, this, MatchId, false);
            }
            return Task.CompletedTask;
        }

        protected override Task ServerBackupSendForfeit(ClassicServer server, int matchId, int playerIndex, List<char> gameLettersPull)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.Forfeit(server, this, playerIndex, gameLettersPull);
            }
            else
            {
                return base.ServerBackupSendForfeit(server, matchId, playerIndex, gameLettersPull);
            }
            return Task.CompletedTask;
        }
        
        protected override Task SendBackupContest(IServer server, string playerId, ClassicRoundResult roundResult)
        {
            if (server.IsLocal)
            {
                AssertTool.ShouldNotBeCalled();
            }
            else
            {
                // The player's index comes from PlayersOrder, which gives -1 if the id is absent.
                // Hand letters and the letters pull are sent only when HasBeenRightlyContested is
                // true; otherwise both are null.
                return ServerBackupContest.Run(server, this, MatchId, PlayersOrder.IndexOf(playerId),
                    roundResult.HasBeenRightlyContested ? roundResult.HandLetters : null,
                    roundResult.HasBeenRightlyContested ? GameLettersPull : null);
            }
            return Task.CompletedTask;
        }

        protected override Task SendBackupContestTimeout(IServer server)
        {
            if (server.IsLocal)
            {
                AssertTool.ShouldNotBeCalled();
            }
            else
            {
                return ServerBackupContestTimeout.Run(server, this, MatchId);
            }
            return Task.CompletedTask;
        }

        protected override Task SendBackupAdditionalMinute(IServer server)
        {
            if (server.IsLocal)
            {
                LocalServerBackup.AdditionalMinute((ClassicServer)server, this);
            }
            else
            {
                return ServerBackupAdditionalMinute.Run(server, this, MatchId);
            }
            return Task.CompletedTask;
        }

        protected override void ServerBackupDisconnectPlayer(IServer server, string playerId,
            int? roundSpentTimeMs)
        {
            // The base hook runs first. The extra steps below apply only to ids listed among the
            // persistent game players.
            base.ServerBackupDisconnectPlayer(server, playerId, roundSpentTimeMs);
            if (PersistentGamePlayerIds.Contains(playerId))
            {
                // The game is adjourned only when this is the last connected player and the game
                // is not already adjourned. Example: with players A and B, if A has already left
                // the room and B disconnects, B is the only connected id, so the game is
                // adjourned.
                if (IsLastPlayerDisconnecting(playerId) && !IsGameAdjourned)
                {
                    AcceptAdjournGame((ClassicServer)server);
                }
                // MatchId and the player's index are copied into locals, so the queued callback
                // uses the values from the moment of disconnection rather than whatever the room
                // holds when the queue runs it. If ServerBackupHandler is null, no disconnection
                // backup is queued.
                int matchId = MatchId;
                int playerIndex = PlayersOrder.IndexOf(playerId);
                ServerBackupHandler?.AddCallbackToQueue(() => SendBackupDisconnectPlayer(server, matchId, playerIndex,
                    roundSpentTimeMs));
            }
        }

        private Task SendBackupDisconnectPlayer(IServer server, int matchId, int playerIndex,
           int? roundSpentTimeMs)
        {
            // Only remote servers record disconnections; on a local server the queued callback
            // just completes.
            if (!server.IsLocal)
            {
                return ServerBackupPlayerDisconnected.Run((ClassicServer)server, this, matchId, playerIndex,
                    roundSpentTimeMs);
            }
            return Task.CompletedTask;
        }

        private bool IsLastPlayerDisconnecting(string playerId)
        {
            // A player counts as connected when not flagged HasLeftRoom. The result is true only
            // if exactly one such player remains and it is the given one, so zero or several
            // connected players give false.
            List<string> connectedPlayersIds = PersistentGamePlayersInfos.Values.Where(playerInfo => !playerInfo.HasLeftRoom).Select(playerInfo => playerInfo.Id).ToList();
            return connectedPlayersIds.Count == 1 && connectedPlayersIds[0].Equals(playerId);
        }

        /// <summary>
        /// Time settings restored from a backup come straight from the stored match settings.
        /// </summary>
        protected override ClassicTimeSettings GetTimeSettings(MatchSettingsBackupJson matchSettings)
        {
            return matchSettings.TimeSettings;
        }

        protected override SettingsPayload CreateSettingsPayload()
        {
            return new ClassicSettingsPayload(RoomId, Settings);
        }
    }
}
