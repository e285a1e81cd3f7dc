/*
 * Adds to the room's player list the room name, game and optional chrono settings, joker, odsNum
 * and vocabulary options, the current round and the future-state request.
 */
using Utils;


namespace ClientServer
{
    public interface IJoinRoomPayload : IRoomPlayersPayload
    {
        string GameRoomName { get; }
        Game.GameSettings GameSettings { get; }

        // Optional (null if default)
        Game.ChronoOptions ChronoOptions { get; }

        bool IsJokerGame { get; }
        int OdsNum { get; }
        VocLevel VocLevel { get; }
        int CurrentGameRoundNum { get; }

        AskingOnlineGameFutureState AskingGameFutureState { get; }
    }
}
