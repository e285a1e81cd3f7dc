/*
 * Shared payload part: the room id and its player list.
 */
using System.Collections.Generic;


namespace ClientServer
{
    public interface IRoomPlayersPayload
    {
        List<GameRoomPlayer> RoomPlayers { get; }
        string GameRoomId { get; }
    }
}
