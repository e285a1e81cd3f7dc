/*
 * Returns the id of the first player flagged as room master in the room's dictionary. It throws
 * when there is none, including for an empty dictionary; with several masters, enumeration order
 * decides which one is returned.
 */
using System;
using System.Collections.Concurrent;

namespace ClientServer
{
    public static class GameRoomHelper
    {
        public static string GetRoomMasterPlayerId(ConcurrentDictionary<string, GameRoomPlayer> gameRoomPlayers)
        {
            foreach (var gameRoomPlayer in gameRoomPlayers.Values)
            {
                if (gameRoomPlayer.IsRoomMaster)
                {
                    return gameRoomPlayer.PlayerId;
                }
            }

            throw new Exception($"CLASSIC ERROR | Room should have one master");
        }
    }
}
