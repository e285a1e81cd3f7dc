/*
 * Orders room players by CompleteInvertedName using ordinal comparison, so order follows character
 * codes, not culture rules. Compare is virtual so the ranking comparer can reuse it as a
 * tie-break.
 */
using System;
using System.Collections.Generic;
using ClientServer;
using Tools;

namespace Modal
{
    public class PlayersListAlphabeticSortComparer : IComparer<IRoomPlayerInfo>
    {
        public virtual int Compare(IRoomPlayerInfo playerInfo1, IRoomPlayerInfo playerInfo2)
        {
            AssertTool.AssertNotNull(playerInfo1);
            AssertTool.AssertNotNull(playerInfo2);

            var firstPlayer = playerInfo1.Player.CompleteInvertedName;
            var secondPlayer = playerInfo2.Player.CompleteInvertedName;
            return string.Compare(firstPlayer, secondPlayer, StringComparison.Ordinal);
        }
    }
}
