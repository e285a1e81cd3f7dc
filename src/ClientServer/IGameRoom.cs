/*
 * Defines the operations every game room offers to the server: membership and spectating, and
 * readiness for game start and for each round. It also covers settings and team updates, chat
 * broadcast, and handing the room's server over through a transfer object. The two enums label
 * notification kinds and the three game outcomes.
 */
using TalreLia.connection.clientserver;
using Game;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Utils;


namespace ClientServer
{
    public enum DgNotificationType
    {
        INVITATION, OPPONENT_PLAYED, OPPONENT_ASKED_CANCEL, GAME_ENDED, REMIND_TO_PLAY, CAN_MAKE_OPP_ABANDON
    }

    public enum GameResultType
    {
        WON, LOST, DRAW
    }

    public interface IGameRoom
    {
        string RoomId { get; }
        string RoomName { get; }
        bool IsPublic { get; }
        bool IsDelayedGame { get; }
        bool CanDeleteEmptyRoom { get; }
        bool IsRoomFullOfPlayers { get; }
        IEnumerable<string> PersistentGamePlayerIds { get; }
        /// <summary>
        /// Room participants in a concurrent dictionary keyed by string, so individual reads and
        /// updates are thread-safe.
        /// </summary>
        ConcurrentDictionary<string, GameRoomPlayer> Players { get; }
        bool IsGameInProgressAndNotEnded { get; }
        bool IsRoomFullOfSpecs { get; }


        void TryUpdateTimeSettings(IServer server, string playerId, TimeSettings timeSettings, ChronoOptions chronoOptions);

        bool TryRemovePlayer(IServer server, OnlinePlayer onlinePlayer);

        bool IsStillPlayers(IServer server);
        void DeletingRoom(IServer server);

        void SetPlayerReadyToStartGame(IServer server, string playerId, Board.HandLetters handLetters = null);
        void SetPlayerNotReadyToStartGame(IServer server, string playerId);

        /// <summary>
        /// chosenHandLetters is required here, unlike the optional handLetters of
        /// SetPlayerReadyToStartGame; force defaults to false.
        /// </summary>
        void ReadyForNextRound(IServer server, string playerId, int roundNum, Board.HandLetters chosenHandLetters, bool force = false);

        // Returns null if can't join, else the actual name of the player (case changing)
        string TryAddPlayer(IServer server, OnlinePlayer player, JoiningRoomPlayerState joiningRoomPlayerState, bool moveToCloneRoom = false);

        void PlayerEndedGame(IServer server, string playerId);

        void PlayerJoinTeam (IServer server, string playerId, string teamId);

        /// <summary>
        /// Game settings are passed with isJokerGame, odsNum and vocLevel as separate arguments
        /// rather than as one object.
        /// </summary>
        void TryUpdateGameSettings(IServer server, string playerId, GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel);

        void TryBroadcastSpecCurrentWordUpdate(IServer server, CurrentWordUpdatePayload currentWordUpdatePayload);

        void StartSpectate(IServer server, string playerId);
        void StopSpectate(IServer server, string playerId);

        void BroadcastTchatMessage(IServer server, TchatMessagePayload tchatMessagePayload);

        void TryUpdateSettings(IServer server, string playerId, OnlineGameSettings settings);

        /// <summary>
        /// Takes only an id and no server, unlike TryAddPlayer.
        /// </summary>
        bool CanPlayerJoin(string playerId);

        // Transfers server ownership from room instance (MemoryGameRoom / CTournamentGameRoom) 
        // to a new transfer object that outlives the room instance.
        // After calling this, the room instance MUST NOT use the old server instance.
        GameRoomTransfer CreateGameRoomTransfer(IServer server);
    }
}
