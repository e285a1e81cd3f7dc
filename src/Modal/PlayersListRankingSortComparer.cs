/*
 * Sorts room players by Elo, highest first, with a missing Elo treated as int.MinValue so unrated
 * players sort last. Equal Elo falls back to alphabetic order.
 */
using ClientServer;
using Tools;

namespace Modal
{
    public class PlayersListRankingSortComparer : PlayersListAlphabeticSortComparer
    {
        public override int Compare(IRoomPlayerInfo playerInfo1, IRoomPlayerInfo playerInfo2)
        {
            AssertTool.AssertNotNull(playerInfo1);
            AssertTool.AssertNotNull(playerInfo2);

            // Both arguments must actually be RoomPlayerInfo, or the cast throws.
            var firstRoomPlayerInfo = (RoomPlayerInfo)playerInfo1;
            var secondRoomPlayerInfo = (RoomPlayerInfo)playerInfo2;

            var firstElo = firstRoomPlayerInfo.Player.Elo ?? int.MinValue;
            var secondElo = secondRoomPlayerInfo.Player.Elo ?? int.MinValue;
            // The arguments are swapped for descending order: 1500 against 1600 gives a positive
            // result, so 1600 comes first.
            var comparison = secondElo.CompareTo(firstElo);
            if (comparison == 0)
            {
                return base.Compare(playerInfo1, playerInfo2);
            }
            return comparison;
        }
    }
}
