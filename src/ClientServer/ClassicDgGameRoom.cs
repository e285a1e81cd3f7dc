using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Board;
using TalreLia.connection.clientserver;
using Game;
using ServerBackup;
using Tools;
using Utils;

namespace ClientServer
{
    /// <summary>
    /// Specializes the classic base room for delayed matches. Pause, resume, clock, contest and
    /// most backup hooks are overridden to do nothing or return empty values.
    /// </summary>
    public class ClassicDgGameRoom : ClassicBaseGameRoom<MatchDgSettingsBackupJson, ClassicDgSettings>
    {
        /// <summary>
        /// Index in PlayersOrder of the player whose cancel request is pending, or -1 when there is
        /// none. It is set by AskCancelGame, reset by accept or decline, restored from backup and
        /// sent in the join payload.
        /// </summary>
        private int PlayerAskingForCancelIndex { get; set; } = -1;

        /// <summary>
        /// The base receives null for three of its arguments. Only the first element of
        /// playersToInvite is kept. A null or empty sequence leaves PlayerToInvite null, which
        /// RefreshPersistentGamePlayersInfos accepts only for matchmaking rooms.
        /// </summary>
        public ClassicDgGameRoom(
            string roomId,
            GameSettings gameSettings,
            bool isJokerGame,
            int odsNum,
            ClassicDgSettings settings,
            IEnumerable<ClassicOnlinePlayer> playersToInvite = null) : base(
            roomId,
            null,
            gameSettings,
            isJokerGame,
            odsNum,
            null,
            null,
            settings
        )
        {
            // Checking Any first avoids the exception First would throw on an empty sequence.
            if (playersToInvite != null && playersToInvite.Any())
            {
                PlayerToInvite = playersToInvite.First();
            }
        }

        /// <summary>
        /// Because this is always true here, CancelGame and HandleInProgressGameJoiningPlayer
        /// always take their delayed-match branches.
        /// </summary>
        public override bool IsDelayedGame => true;

        private bool IsMatchmakingGame => Settings.IsMatchmaking;
        /// <summary>
        /// True from the creation of a friend match until DgGameAccepted, or when restored from a
        /// WAIT_FOR_OPPONENT_ACCEPT state. While true, BroadcastNextRoundDgInfoAndNotification
        /// sends no push notifications.
        /// </summary>
        private bool IsWaitingForOpponentAccept { get; set; }
        /// <summary>
        /// Holds only REMIND_TO_PLAY, CAN_FORCE_OPP_ABANDON or null. It gates
        /// CanMakeOpponentAbandon and is reported as the next state to leaving players.
        /// </summary>
        private MatchState? ReminderState { get; set; }

        public void UpdateReminderState(MatchState state)
        {
            // The lock on Players makes the update atomic with the read in CanMakeOpponentAbandon.
            lock (Players)
            {
                // Any other state clears the reminder. For example, IN_PROGRESS after a round
                // yields null.
                ReminderState = state == MatchState.REMIND_TO_PLAY || state == MatchState.CAN_FORCE_OPP_ABANDON
                    ? state
                    : (MatchState?) null;
            }
        }

        /// <summary>
        /// Only another player of the match may force the forfeit of the player to play, once the match allows it.
        /// </summary>
        public bool CanMakeOpponentAbandon(string senderId, string forfeiterPlayerId)
        {
            lock (Players)
            {
                // All four checks must pass. A sender equal to the forfeiter, a sender outside the
                // persistent players, or any reminder state other than CAN_FORCE_OPP_ABANDON
                // returns false.
                return ReminderState == MatchState.CAN_FORCE_OPP_ABANDON && IsTurnToPlay(forfeiterPlayerId) &&
                       !forfeiterPlayerId.Equals(senderId) && PersistentGamePlayerIds.Contains(senderId);
            }
        }

        private ClassicOnlinePlayer PlayerToInvite { get; set; }

        protected override MessageType GetSettingsMessageType()
        {
            return MessageType.DG_SETTINGS;
        }

        /// <summary>
        /// When a matchmaking match still holds its placeholder, a joining player who is not
        /// already in the game replaces "virtual_mm" everywhere before the base handles the join.
        /// Every other join goes straight to the base.
        /// </summary>
        protected override Pair<bool, JoiningRoomPlayerState> HandleInProgressGameJoiningPlayer(
            IServer server,
            ClassicOnlinePlayer player,
            JoiningRoomPlayerState joiningRoomPlayerState)
        {
            Logger.TryLogLockInfo(RoomId + " PersistentGamePlayersInfos 1");
            // The swap runs under the PersistentGamePlayersInfos lock so the removal, the addition
            // and the hand/order rewrite are seen together.
            lock (PersistentGamePlayersInfos)
            {
                Logger.TryLogLockInfo(RoomId + " PersistentGamePlayersInfos 1", Logger.LockState.Obtained);
                // fix matchmaking player reconnecting and overwriting the virtual mm info in the in progress room
                if (IsDelayedGame && IsMatchmakingGame && IsMissingOpponent &&
                    joiningRoomPlayerState != JoiningRoomPlayerState.PLAYER_IS_ALREADY_IN_GAME)
                {
                    // If the placeholder cannot be removed, the join fails with an exception. The
                    // release is logged first because the exception leaves the lock.
                    if (!PersistentGamePlayersInfos.TryRemove(
                           "virtual_mm",
                           out _))
                    {
                        Logger.TryLogLockInfo(RoomId + " PersistentGamePlayersInfos 1-2", Logger.LockState.Release);
                        throw new Exception(
                            "Player was not removed from PersistentGamePlayersInfos"
                        );
                    }
                    // The real player is added before RefreshVirtualPlayerInfo moves the
                    // placeholder's hand letters and turn slot to the new id.
                    AddPersistentPlayerInfo(player);
                    RefreshVirtualPlayerInfo(player.Id);
                }
            }

            // Logged on both paths once the lock is left, then base handling continues with the
            // already swapped state.
            Logger.TryLogLockInfo(RoomId + " PersistentGamePlayersInfos 1-1", Logger.LockState.Release);
            return base.HandleInProgressGameJoiningPlayer(server, player, joiningRoomPlayerState);
        }

        /// <summary>
        /// Delayed matches are never paused, so this and ResumeGame do nothing.
        /// </summary>
        protected override void TryPauseGame(long currentTickTimeMs)
        {
        }

        protected override void ResumeGame(long currentTickTimeMs)
        {
        }

        /// <summary>
        /// No spent round time is reported for delayed rounds.
        /// </summary>
        protected override int? GetRoundSpentTimeMs(string playerId)
        {
            return null;
        }

        /// <summary>
        /// For matchmaking rooms every player id passes. HandleInProgressGameJoiningPlayer then
        /// decides whether the joiner replaces the placeholder.
        /// </summary>
        public override bool CanPlayerJoin(string playerId)
        {
            // We're always ok since the opponent disconnection will be manage in the app and not in room
            return IsMatchmakingGame || base.CanPlayerJoin(playerId);
        }

        /// <summary>
        /// Transfers the placeholder's identity to playerId in two places. Its hand letters are
        /// re-keyed, and its slot in PlayersOrder is overwritten in place. Overwriting in place
        /// keeps PlayerTurnIndex pointing at the same seat. For example, ["a","virtual_mm"] becomes
        /// ["a","b"]. Each missing piece throws.
        /// </summary>
        private void RefreshVirtualPlayerInfo(string playerId)
        {
            if (!PlayersHandLetters.TryRemove("virtual_mm", out var playerHandLetters))
                throw new Exception(
                    "HandLetters was not removed from PlayersHandLetters"
                );
            if (!PlayersHandLetters.TryAdd(playerId, playerHandLetters))
                throw new Exception(
                    "HandLetters was not added to PlayersHandLetters"
                );

            var index = PlayersOrder.FindIndex(s => s.Equals("virtual_mm"));
            if (index == -1)
                throw new Exception(
                    "Virtual player should be in PlayersOrder"
                );

            PlayersOrder[index] = playerId;
        }

        private bool IsMissingOpponent => PersistentGamePlayersInfos.Count == 2
            && PersistentGamePlayersInfos.ContainsKey("virtual_mm");

        /// <summary>
        /// No shuffling happens. The placeholder or invitee is moved to the end of the given list,
        /// so the other player comes first. For friend matches PlayerToInvite is cleared
        /// afterwards, so it is consumed by a single setup.
        /// </summary>
        protected override void ShufflePlayersOrder(
            List<PersistentPlayerInfo<ClassicOnlinePlayer>> players)
        {
            var creatorPlayer =
                PersistentGamePlayersInfos[
                    IsMatchmakingGame ? "virtual_mm" : PlayerToInvite.PlayerId];
            players.Remove(creatorPlayer);
            players.Add(creatorPlayer);
            if (!IsMatchmakingGame) PlayerToInvite = null;
        }

        /// <summary>
        /// Runs only when the base reports no error. It then builds the initial match info, sends
        /// it to PlayersOrder[0] and, for friend matches, invites PlayersOrder[1]. Any failure is
        /// returned as a user-facing error string instead of being thrown.
        /// </summary>
        public override string MatchCreationSuccessful(
            ClassicServer server,
            int matchId,
            Dictionary<string, int> playersRank)
        {
            var error = base.MatchCreationSuccessful(server, matchId, playersRank);

            if (error == null)
            {
                // Both players start at a score of 0, one entry per PlayersOrder position.
                var scoreList = new List<int>
                {
                    0,
                    0
                };
                List<string> playersName = null;
                try
                {
                    // Looking up a name throws if an id in PlayersOrder has no persistent info.
                    // The catch turns that into a logged error and the returned message.
                    playersName = PlayersOrder.Select(
                        playerId => PersistentGamePlayersInfos[playerId].Player.TruncatedName
                    ).ToList();
                }
                catch (Exception e)
                {
                    Logger.LogError(
                        "CLASSIC ERROR | MatchCreationSuccessful | PlayersOrder: " +
                        string.Join("/", PlayersOrder) + "\n"
                        + "PersistentGamePlayersInfos: " +
                        string.Join(
                            "/", PersistentGamePlayersInfos
                        ) + "\n" + e);
                    error = "Un problème est survenu lors de la création du match.";
                }

                if (error == null)
                {
                    // Matchmaking waits for an opponent to be found, while a friend match waits for
                    // the invited player to accept.
                    var nextMatchState = (IsMatchmakingGame
                        ? MatchState.WAIT_FOR_OPPONENT
                        : MatchState.WAIT_FOR_OPPONENT_ACCEPT);

                    // Only friend matches wait for an acceptance, which suppresses notifications
                    // until DgGameAccepted.
                    IsWaitingForOpponentAccept = nextMatchState ==
                                                 MatchState.WAIT_FOR_OPPONENT_ACCEPT;
                    var startCreationInfo = new ClassicDgSimpleInfo(
                        matchId,
                        PlayersOrder,
                        playersName,
                        scoreList,
                        0,
                        nextMatchState,
                        DateTime.Now,
                        Settings.IsRanked,
                        new GlobalGameSettings(
                            GameSettings,
                            IsJokerGame,
                            OdsNum
                        ),
                        null, null
                    );
                    // The creation info goes to PlayersOrder[0] before any invitation attempt. An
                    // invitation failure below still returns an error even though this message was
                    // already sent.
                    server.SendDgCreatedToCreatorPlayer(PlayersOrder[0], startCreationInfo);
                    if (!IsMatchmakingGame)
                    {
                        try
                        {
                            // The player at PlayersOrder[0] is the inviter and the id at
                            // PlayersOrder[1] is the invitee.
                            server.InviteToPlayDelayedGame(
                                PersistentGamePlayersInfos[PlayersOrder[0]].Player,
                                PlayersOrder[1],
                                startCreationInfo
                            );
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(
                                "CLASSIC ERROR | MatchCreationSuccessful | PlayersOrder: " +
                                string.Join("/", PlayersOrder) + "\n"
                                + "PersistentGamePlayersInfos: " +
                                string.Join(
                                    "/", PersistentGamePlayersInfos
                                ) + "\n" + e);
                            error = "Un problème est survenu lors de la création du match.";
                        }
                    }
                }
            }

            return error;
        }

        protected override Task SendBackupStartGame(ClassicServer server)
        {
            // A local server is not expected to reach this; the assertion flags it and no backup
            // is made.
            if (server.IsLocal)
            {
                AssertTool.ShouldNotBeCalled();
                return Task.CompletedTask;
            }

            // Writes the newly created delayed game to server backup, including persistent
            // players, turn order, hand letters and the remaining letter pool.
            return ServerBackupCreateDgGame.Run(
                server,
                this,
                Settings,
                IsJokerGame,
                GameSettings,
                OdsNum,
                PersistentGamePlayersInfos,
                PlayersOrder,
                PlayersHandLetters,
                null,
                GameLettersPull
            );
        }

        protected override Message HandleGoToNextRoundOrGameEndedMessage(
            IServer server,
            bool isGameEnded,
            int previousTurnPlayerIndex)
        {
            // Clearing the reminder comes first. IN_PROGRESS is not a reminder state, so any
            // pending REMIND_TO_PLAY or CAN_FORCE_OPP_ABANDON is dropped once a round completes.
            UpdateReminderState(MatchState.IN_PROGRESS);
            var message = base.HandleGoToNextRoundOrGameEndedMessage(
                server,
                isGameEnded,
                previousTurnPlayerIndex
            );
            // After the in-room message is built, players outside the room are updated using the
            // id of the player whose turn just ended.
            BroadcastNextRoundDgInfoAndNotification(
                (ClassicServer) server,
                PlayersOrder[previousTurnPlayerIndex],
                isGameEnded
            );
            return message;
        }

        protected override MessageType GetNextRoundOrEndedGameMessageType(bool isGameEnded)
        {
            return isGameEnded ? MessageType.GAME_DG_ENDED : MessageType.GO_TO_NEXT_DG_ROUND;
        }

        /// <summary>
        /// Sends the round update to connected players who are not in the room, and a push
        /// notification to players who should learn about the move.
        /// </summary>
        private void BroadcastNextRoundDgInfoAndNotification(
            ClassicServer server,
            string endedRoundPlayerId,
            bool isGameEnded)
        {
            var scoresList = ComputeStaticScoresList(isGameEnded);

            // Takes the first forfeiting player id found in any round result, or null when no
            // round recorded a forfeit.
            var currentPlayerId = RoundsResults.Values.Where(
                                                   roundResult =>
                                                       roundResult.ForfeitPlayerIds.Any()
                                               )
                                               .Select(
                                                   roundResult =>
                                                       roundResult.ForfeitPlayerIds
                                                                  .FirstOrDefault()
                                               )
                                               .FirstOrDefault();

            // The state is ENDED when the game is over, otherwise null.
            var updatePayload = new ClassicDgUpdatePayload(MatchId, PlayerTurnIndex, scoresList,
                isGameEnded ? MatchState.ENDED : (MatchState?) null, currentPlayerId);
            var message = new Message(
                MessageType.UPDATE_OUT_OF_ROOM_NEXT_ROUND_DG_INFO,
                server.Id,
                updatePayload
            );
            foreach (var playerId in PersistentGamePlayerIds)
            {
                // Players currently in the room are skipped because they receive the in-room
                // message instead.
                if (server.IsPlayerConnectedToServer(playerId, out _)
                    && !RoomPlayerIds.Contains(playerId))
                    server.TrySendMessage(playerId, message);
                // The player who just ended the round is skipped unless they are the forfeiter.
                // Example: with players a and b, if a plays normally only b is notified, but if a
                // forfeited both are notified.
                if (!playerId.Equals(endedRoundPlayerId) || playerId.Equals(currentPlayerId))
                {
                    //Si le joueur n'a pas encore confirmé qu'il était prêt à jouer, on ne veut pas lui envoyer des messages sur le round précédent ou on lui dit que son adversaire a joué.
                    if (!IsWaitingForOpponentAccept)
                    {
                        GameResultType? result = null;
                        bool? forfeit = null;
                        if (isGameEnded)
                        {
                            var playerIndex = PlayersOrder.IndexOf(playerId);
                            var playerScore = scoresList[playerIndex];
                            // With two players, (playerIndex + 1) % 2 picks the other seat. For
                            // example, scores [30, 25] give WON to index 0 and LOST to index 1.
                            // Equal scores give DRAW.
                            var otherPlayerScore = scoresList[(playerIndex + 1) % 2];
                            result = playerScore > otherPlayerScore ? GameResultType.WON
                                : playerScore < otherPlayerScore ? GameResultType.LOST
                                : GameResultType.DRAW;
                            // The game counts as ended by forfeit whenever any round recorded a
                            // forfeiting player.
                            forfeit = currentPlayerId != null;
                        }

                        TrySendGameUpdatePushNotification(
                            server,
                            playerId,
                            result,
                            forfeit
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Produces one score per PlayersOrder entry in the same order, so list positions match
        /// seat indices in the callers.
        /// </summary>
        private List<int> ComputeStaticScoresList(bool isGameEnded)
        {
            return PlayersOrder.Select(playerId => (int) ClassicClient.ComputeStaticDgScore(
                                           playerId,
                                           Settings,
                                           RoundsResults,
                                           PlayersHandLetters,
                                           PersistentGamePlayersInfos,
                                           isGameEnded
                                       ))
                               .ToList();
        }

        protected override void SendLeavingPlayerGameSummary(IServer server, string playerId)
        {
            // Nothing is sent before a match id exists or to players who are not part of the
            // match.
            if (MatchId <= 0 || !PersistentGamePlayerIds.Contains(playerId)) return;

            var gameEnded = IsGameEnded;
            var currentPlayerId =
                RoundsResults.Values.SelectMany(result => result.ForfeitPlayerIds).FirstOrDefault();
            // The state is chosen in priority order. ENDED beats a pending cancel
            // (WAIT_FOR_CANCEL), which beats the current reminder state, which may be null.
            var nextState = gameEnded
                ? MatchState.ENDED
                : AskingGameFutureState == AskingOnlineGameFutureState.CANCEL
                    ? MatchState.WAIT_FOR_CANCEL
                    : ReminderState;
            var updatePayload = new ClassicDgUpdatePayload(
                MatchId, PlayerTurnIndex, ComputeStaticScoresList(gameEnded), nextState,
                currentPlayerId
            );
            server.TrySendMessage(
                playerId,
                new Message(
                    MessageType.UPDATE_OUT_OF_ROOM_NEXT_ROUND_DG_INFO,
                    server.Id,
                    updatePayload
                )
            );
        }

        /// <summary>
        /// Builds the next-round payload from the most recent round result, plus the hand letters
        /// of the player who just played.
        /// </summary>
        protected override GoToNextClassicRoundPayload CreateGoToNextRoundPayload(
            int previousTurnPlayerIndex)
        {
            AssertTool.AssertIsTrue(IsStillPlayingPlayers);

            var previousTurnPlayerId = PlayersOrder[previousTurnPlayerIndex];

            // The latest round is the one with the highest key. RoundsResults must be non-empty,
            // otherwise Last throws.
            var roundsNum = RoundsResults.Select(pair => pair.Key).ToList();
            roundsNum.Sort();
            var latestRoundResult = RoundsResults[roundsNum.Last()];

            return new GoToNextDgClassicRoundPayload(
                RoomId,
                CurrentPlayedRoundNum,
                PlayersOrder[PlayerTurnIndex],
                previousTurnPlayerId,
                PlayersHandLetters[previousTurnPlayerId],
                latestRoundResult.PlayerId,
                latestRoundResult.Word,
                latestRoundResult.HandLetters,
                latestRoundResult.LettersOnBoardYetIndices,
                latestRoundResult.SwitchedLetters,
                latestRoundResult.ForfeitPlayerIds
            );
        }

        protected override bool IsContestManual => false;

        protected override void TrySendServerBackupPlayerReconnected(IServer server, string playerId)
        {
            //Nothing
        }

        protected override void TrySendBackupContinueMatch(IServer server)
        {
            //Nothing
        }

        protected override MessageType JoinRoomSuccessMessageType => MessageType.JOIN_DG_ROOM_SUCCESS;

        /// <summary>
        /// The hand-letter dictionary and the turn-order list are copied, so the payload is a
        /// snapshot unaffected by later room changes. A MatchId of 0 is sent as null.
        /// </summary>
        protected override Payload CreateJoinClassicRoomPayload(
            bool movedToCloneRoom,
            List<ClassicRoundResult> roundsResults,
            bool isGameEnded,
            string playerTurnId,
            IEnumerable<string> waitForPlayersNextRoundReady,
            Dictionary<string, ClassicSpecPlayerInfo> specPlayersInfo)
        {
            return new JoinClassicDgRoomPayload(
                RoomId,
                Players.Values.ToList(),
                GameSettings,
                IsJokerGame,
                OdsNum,
                Settings,
                MatchId == default(int) ? (int?) null : MatchId,
                StartingPlayerId,
                CurrentPlayedRoundNum,
                PlayersLeftTimeMs,
                PersistentGamePlayersInfos.Values
                                          .ToList(),
                new Dictionary<string, HandLetters>(
                    PlayersHandLetters
                ),
                roundsResults,
                RoundSpentTimeMs,
                WaitReconnectionSpentTimeMs,
                AskingGameFutureState,
                isGameEnded,
                new List<string>(PlayersOrder),
                playerTurnId,
                waitForPlayersNextRoundReady,
                PlayerAskingForCancelIndex
            );
        }

        /// <summary>
        /// After the base handling, every persistent player is marked ready for the next round,
        /// creating an entry when missing. The advance to the next round or end of game then runs
        /// inside the same RoundInfo lock.
        /// </summary>
        protected override void HandleRoundEndedLateStuff(
            IServer server,
            string playerId,
            ClassicRoundResult roundResult,
            bool hasTimeExpired,
            bool sendDgNextRoundMessage)
        {
            base.HandleRoundEndedLateStuff(server, playerId, roundResult, hasTimeExpired, sendDgNextRoundMessage);
            Logger.TryLogLockInfo(RoomId + " RoundInfo 2");
            lock (RoundInfo)
            {
                Logger.TryLogLockInfo(RoomId + " RoundInfo 2", Logger.LockState.Obtained);
                foreach (var p in PersistentGamePlayersInfos.Values)
                {
                    var persistentId = p.Id;
                    if (!RoundInfo.ContainsKey(persistentId))
                    {
                        if (!RoundInfo.TryAdd(persistentId, CreateReadyForNextRoundInfo()))
                        {
                            // The release is logged before throwing because the exception leaves
                            // the lock.
                            Logger.TryLogLockInfo(RoomId + " RoundInfo 2-2", Logger.LockState.Release);
                            throw new Exception(
                                "Round info was not added in RoundInfo"
                            );
                        }
                    }
                    else
                    {
                        RoundInfo[persistentId].IsReadyForNextRound = true;
                    }
                }

                if (sendDgNextRoundMessage) TryGoToNextRoundOrEndGame(server, playerId);
            }

            Logger.TryLogLockInfo(RoomId + " RoundInfo 2-1", Logger.LockState.Release);
        }

        /// <summary>
        /// Sends nothing. The round outcome reaches players through the next-round payload and the
        /// out-of-room broadcast.
        /// </summary>
        protected override void CreateAndSendRoundEndedMessage(
            IServer server,
            ClassicRoundResult roundResult)
        {
        }

        /// <summary>
        /// The opponent is the first persistent player whose id differs from playerId, and their
        /// truncated name is shown. A result means GAME_ENDED, otherwise OPPONENT_PLAYED. First
        /// throws if no other player exists.
        /// </summary>
        private void TrySendGameUpdatePushNotification(
            ClassicServer server,
            string playerId,
            GameResultType? result,
            bool? forfeit)
        {
            var otherPlayer = PersistentGamePlayersInfos.First(info => !info.Value.Id.Equals(playerId))
                                                        .Value.Player;
            var notificationType = result.HasValue ? DgNotificationType.GAME_ENDED : DgNotificationType.OPPONENT_PLAYED;
            server.TrySendDgNotificationPush(notificationType, playerId, MatchId, otherPlayer.TruncatedName, result: result, forfeit: forfeit);
        }

        private void TrySendAskCancelGamePushNotification(
            ClassicServer server,
            string playerId)
        {
            var otherPlayer = PersistentGamePlayersInfos.First(info => !info.Value.Id.Equals(playerId))
                                                        .Value.Player;
            server.TrySendDgNotificationPush(DgNotificationType.OPPONENT_ASKED_CANCEL, playerId, MatchId, otherPlayer.TruncatedName);
        }

        /// <summary>
        /// Records the requester's seat index. The match id and index are copied into locals, so
        /// the queued backup callback uses the values at request time even after accept or decline
        /// resets the field to -1.
        /// </summary>
        protected override void AskCancelGame(
            ClassicServer server,
            AskCancelAdjournOrNewGamePayload payload)
        {
            base.AskCancelGame(server, payload);
            PlayerAskingForCancelIndex = PlayersOrder.IndexOf(payload.PlayerId);
            var matchId = MatchId;
            var playerAskingForCancelIndex = PlayerAskingForCancelIndex;
            ServerBackupHandler?.AddCallbackToQueue(
                () =>
                {
                    // A local server is not expected to queue this backup; the assertion flags it
                    // and the callback completes immediately.
                    if (server.IsLocal) AssertTool.ShouldNotBeCalled();
                    else
                        return ServerBackupAskCancelDg.Run(
                            server,
                            matchId,
                            payload.PlayerId,
                            playerAskingForCancelIndex
                        );

                    return Task.CompletedTask;
                }
            );
        }

        protected override void BroadcastAskCancelGame(
            ClassicServer server,
            AskCancelAdjournOrNewGamePayload payload)
        {
            var matchPayload = new MatchIdAndPlayerIdPayload(MatchId, payload.PlayerId);
            var message = new Message(
                MessageType.ASK_CANCEL_DG, server.Id, matchPayload
            );
            // Every other persistent player gets the push notification, but only connected ones
            // get the in-app message.
            foreach (var playerId in PersistentPlayerIdsExcept(payload.PlayerId))
            {
                if (server.IsPlayerConnectedToServer(playerId, out _))
                    server.TrySendMessage(playerId, message);
                TrySendAskCancelGamePushNotification(server, playerId);
            }
        }

        public override void AcceptCancelGame(ClassicServer server, bool tryTriggerNewGame = true)
        {
            base.AcceptCancelGame(server, tryTriggerNewGame);
            // The reset runs after the base has handled the acceptance, so the pending request is
            // cleared.
            PlayerAskingForCancelIndex = -1;
        }

        public override void DeclineCancelGame(
            IServer server,
            DeclineCancelAdjournOrNewGamePayload payload)
        {
            base.DeclineCancelGame(server, payload);
            var matchId = MatchId;
            // The decliner's seat index is captured before the reset below, so the queued backup
            // records who declined.
            var playerDecliningCancelIndex = PlayersOrder.IndexOf(payload.PlayerId);
            ServerBackupHandler?.AddCallbackToQueue(
                () =>
                {
                    if (server.IsLocal) AssertTool.ShouldNotBeCalled();
                    else
                        return ServerBackupDeclineCancelDg.Run(
                            (ClassicServer) server,
                            matchId,
                            payload.PlayerId,
                            playerDecliningCancelIndex
                        );

                    return Task.CompletedTask;
                }
            );
            PlayerAskingForCancelIndex = -1;
        }

        protected override void BroadcastDeclineCancelGame(
            IServer server,
            DeclineCancelAdjournOrNewGamePayload payload)
        {
            var matchPayload = new MatchIdAndPlayerIdPayload(MatchId, payload.PlayerId);
            var message = new Message(
                MessageType.DECLINE_CANCEL_DG, server.Id, matchPayload
            );
            // The decline message goes to every connected persistent player, including the one who
            // declined.
            foreach (var playerId in PersistentGamePlayerIds)
            {
                if (((ClassicServer) server).IsPlayerConnectedToServer(playerId, out _))
                    server.TrySendMessage(playerId, message);
                TrySendAskCancelGamePushNotification((ClassicServer)server, playerId);
            }
        }

        protected override Task SendBackupAdjournGame(ClassicServer server)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Delayed matches keep no clock here, so time left is always reported as 0.
        /// </summary>
        protected override int GetPlayerTimeLeft(string playerId, bool includeAdditionalMinute = true)
        {
            return 0;
        }

        protected override Task SendBackupContest(IServer server, string playerId, ClassicRoundResult roundResult)
        {
            return Task.CompletedTask;
        }

        protected override Task SendBackupContestTimeout(IServer server)
        {
            return Task.CompletedTask;
        }

        protected override Task SendBackupAdditionalMinute(IServer server)
        {
            return Task.CompletedTask;
        }

        protected override void UpdateLoadRoomPlayerAskingForCancelIndex(GameContextBackupJson gameContext)
        {
            // A missing backup context means no pending cancel request, so the index becomes -1.
            PlayerAskingForCancelIndex = gameContext?.PlayerAskingForCancelIndex ?? -1;
        }

        protected override void UpdateLoadRoomAskingGameFutureState<Gsb>(
            RetrievedBaseClassicMatchInfo<Gsb, MatchDgSettingsBackupJson, ClassicDgSettings> match)
        {
            // A stored WAIT_FOR_CANCEL state restores the pending cancel directly, without base
            // handling.
            if (match.State == MatchState.WAIT_FOR_CANCEL)
            {
                AskingGameFutureState = AskingOnlineGameFutureState.CANCEL;
                return;
            }

            base.UpdateLoadRoomAskingGameFutureState(match);
        }

        /// <summary>
        /// Restores both the acceptance flag and the reminder state from the stored match state
        /// when the room is loaded.
        /// </summary>
        protected override void UpdateWaitForOpponentAcceptRoomLoad(MatchState matchState)
        {
            IsWaitingForOpponentAccept = matchState == MatchState.WAIT_FOR_OPPONENT_ACCEPT;
            UpdateReminderState(matchState);
        }

        /// <summary>
        /// Marks the invitee's acceptance, which re-enables push notifications for later rounds.
        /// </summary>
        public void DgGameAccepted()
        {
            IsWaitingForOpponentAccept = false;
        }

        protected override ClassicTimeSettings GetTimeSettings(MatchDgSettingsBackupJson matchSettings)
        {
            return null;
        }

        protected override void CancelGame(IServer server, bool tryTriggerNewGame = true)
        {
            // With IsDelayedGame as defined here, this branch is always taken. Players are only
            // told the match is canceled through DG_CANCELED.
            if (IsDelayedGame)
            {
                CancelDgGame(server, MatchId, PersistentGamePlayerIds);
                return;
            }

            base.CancelGame(server, tryTriggerNewGame);
        }

        public void DgMatchCleaned(ClassicServer server, DgCleaningType cleaningType)
        {
            var matchPayload = new MatchIdPayload(MatchId);
            var message = new Message(
                MessageType.DG_CANCELED, server.Id, matchPayload
            );
            // Only connected persistent players receive the cancel message; no push notification
            // is sent.
            foreach (var playerId in PersistentGamePlayerIds)
                if (server.IsPlayerConnectedToServer(playerId, out _))
                    server.TrySendMessage(playerId, message);
        }

        /// <summary>
        /// Being static, this can notify players of a match without a loaded room. Null ids and
        /// disconnected players are skipped.
        /// </summary>
        public static void CancelDgGame(
            IServer server,
            int matchId,
            IEnumerable<string> playersId)
        {
            var matchPayload = new MatchIdPayload(matchId);
            var message = new Message(
                MessageType.DG_CANCELED, server.Id, matchPayload
            );
            foreach (var playerId in playersId)
                if (playerId != null && ((ClassicServer) server).IsPlayerConnectedToServer(playerId, out _))
                    server.TrySendMessage(playerId, message);
        }

        protected override void RefreshPersistentGamePlayersInfos(IServer server)
        {
            base.RefreshPersistentGamePlayersInfos(server);
            AssertTool.AssertIsTrue(
                PersistentGamePlayersInfos.Count == 1
            );
            AssertTool.AssertIsTrue(
                IsMatchmakingGame || PlayerToInvite != null
            );
            var player = IsMatchmakingGame
                ? ClassicOnlinePlayer.InstantiateMatchmakingPlayer()
                : PlayerToInvite;
            AddPersistentPlayerInfo(player);
        }

        protected override SettingsPayload CreateSettingsPayload()
        {
            // Sends the delayed-match settings for this room.
            return new ClassicDgSettingsPayload(RoomId, Settings);
        }
    }
}
