/*
 * Read-only holder for the game settings, the joker flag, OdsNum and VocLevel, all fixed once by
 * the constructor.
 */
using Game;
using Utils;

namespace Modal
{
    public class OverallGameSettings
    {
        public OverallGameSettings(GameSettings gameSettings, bool isJokerGame, int odsNum, VocLevel vocLevel)
        {
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            OdsNum = odsNum;
            VocLevel = vocLevel;
        }

        public GameSettings GameSettings { get; }
        public bool IsJokerGame { get; }
        public int OdsNum { get; }
        public VocLevel VocLevel { get; }
    }
}
