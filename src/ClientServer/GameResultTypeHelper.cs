/*
 * Converts game results to and from the keys won, lost and draw. GetFromKey tests each enum value
 * and returns null for a null or unknown key.
 */
using Tools;
using UnityEngine;

namespace ClientServer
{
    public static class GameResultTypeHelper
    {
        public static GameResultType? GetFromKey(string resultKey)
        {
            if (resultKey != null)
                foreach (GameResultType gameResultType in System.Enum.GetValues(typeof(GameResultType)))
                    if (GetKey(gameResultType).Equals(resultKey))
                        return gameResultType;
            return null;
        }

        /// <summary>
        /// Values other than the three listed trigger AssertTool.ShouldNotBeCalled and return null.
        /// </summary>
        public static string GetKey(GameResultType result)
        {
            switch (result)
            {
                case GameResultType.WON: return "won";
                case GameResultType.LOST: return "lost";
                case GameResultType.DRAW: return "draw";
                default:
                    AssertTool.ShouldNotBeCalled();
                    return null;
            }
        }
    }
}
