/*
 * Maps each GameMode value to a storage key and to its letter counts: how many letters are drawn
 * and how many may be played in one move. GameSettings.ConvertFromGameMode reads both counts to
 * turn a mode into settings. GetFromKey falls back to NORMAL for a null or unknown key.
 */
using System;
using System.Collections.Generic;

namespace Game
{
    [Obsolete("GameModeHelper is deprecated, use GameSettings instead.")]
    public static class GameModeHelper
    {
        /// <summary>
        /// Each value needs a case in GetKey, because the comparison calls Equals on GetKey's
        /// result for every value.
        /// </summary>
        public static GameMode GetFromKey(string gameModeKey)
        {
            if (gameModeKey != null)
                foreach (GameMode value in Enum.GetValues(typeof(GameMode)))
                    if (GetKey(value).Equals(gameModeKey))
                        return value;
            return GameMode.NORMAL;
        }

        public static string GetKey(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.NORMAL:
                    return "normal_game_mode";
                case GameMode._7_ON_8:
                    return "_7_on_8_game_mode";
                case GameMode._7_AND_8:
                    return "_7_and_8_game_mode";
            }

            Tools.AssertTool.ShouldNotBeCalled();
            return null;
        }

        /// <summary>
        /// NORMAL draws 7, and both other modes draw 8. A value with no case asserts and falls back
        /// to 7.
        /// </summary>
        public static int GetPulledLettersNumber(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.NORMAL:
                    return 7;
                case GameMode._7_ON_8:
                case GameMode._7_AND_8:
                    return 8;
            }

            Tools.AssertTool.NotImplemented();
            return 7;
        }

        /// <summary>
        /// Only _7_AND_8 allows 8 letters played; _7_ON_8 draws 8 but allows at most 7 played.
        /// </summary>
        public static int GetMaxPlayedLettersNumber(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.NORMAL:
                case GameMode._7_ON_8:
                    return 7;
                case GameMode._7_AND_8:
                    return 8;
            }

            Tools.AssertTool.NotImplemented();
            return 7;
        }

        /// <summary>
        /// Returns a fresh array in enum order on each call.
        /// </summary>
        public static GameMode[] AllValues()
        {
            List<GameMode> res = new List<GameMode>();
            foreach (GameMode value in Enum.GetValues(typeof(GameMode)))
            {
                res.Add(value);
            }

            return res.ToArray();
        }
    }
}
