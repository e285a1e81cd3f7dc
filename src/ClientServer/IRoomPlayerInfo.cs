/*
 * Reports a player's room, its visibility and capacity flags, and whether the player is in a game.
 * It also tells whether a given player id can reconnect.
 */
namespace ClientServer
{
    public interface IRoomPlayerInfo
    {
        ClassicOnlinePlayer Player { get; }
        string RoomId { get; }
        string RoomName { get; }

        bool IsPlayingGame { get; }
        bool IsInRoom { get; }
        bool IsRoomPublic { get; }
        bool IsRoomFullOfPlayers { get; }
        bool IsRoomFullOfSpecs { get; }
        bool IsRoomFull { get; }

        bool IsJoinableOrInvitable { get; }

        bool CanReconnect(string playerId);
    }
}
