/*
 * Abstract base holding a game's settings, joker flag, time settings and OdsNum, all set once in
 * the constructor; Ts lets subclasses expose their own TimeSettings type.
 */
using System;
using Game;

#nullable enable
namespace Utils
{
    public abstract class GameContainer<Ts> : IGameContainer where Ts: TimeSettings
    {
        protected GameContainer(GameSettings gameSettings, Boolean? isJokerGame, Ts timeSettings, int odsNum)
        {
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            TimeSettings = timeSettings;
            OdsNum = odsNum;
        }

        public GameSettings GameSettings { get; }
        public Boolean? IsJokerGame { get; }
        public Ts TimeSettings { get; }
        public int OdsNum { get; }
    }
}
