/*
 * Defines the fixed catalogue of computer opponents: a local series of levels 1 to 4 and an online
 * series of levels 1 to 6. A bot is identified by a string id made of a prefix plus its level.
 * Every other lookup (name, room name, vocabulary level, word level, colour, time, game settings)
 * takes the local flag and the level and dispatches to a per-series switch. GetBotLevel decodes an
 * id back to a level, which also decides whether a player id is a bot at all. Levels outside a
 * table report through AssertTool and then return a fallback value.
 */
using Board;
using TalreLia.utils;
using Game;
using System;
using Tools;
using UnityEngine;
using Utils;

namespace ClientServer
{
    public static class OnlineBotHelper
    {
        /// <summary>
        /// These are the id prefixes; the local one contains the online one, which is why lookups
        /// test the local prefix first.
        /// </summary>
        private const string ONLINE_BOT_BASE_ID = "bot";
        private const string LOCAL_BOT_BASE_ID = "locbot";

        /// <summary>
        /// Builds ids such as "bot3" for online level 3 or "locbot2" for local level 2; a level
        /// below 1 is reported through AssertTool.ShouldNotBeCalled.
        /// </summary>
        public static string GetBotId(bool isLocal, int botLevel)
        {
            if (botLevel < 1)
            {
                AssertTool.ShouldNotBeCalled();
            }

            return (isLocal ? LOCAL_BOT_BASE_ID : ONLINE_BOT_BASE_ID) + botLevel.ToString();
        }
        /// <summary>
        /// Inverts GetBotId: "locbot2" gives 2 and "bot5" gives 5. An id with neither prefix, an
        /// empty suffix or a non-numeric suffix gives 0. The prefix is found with Contains but the
        /// digits are read from its fixed length onward, so the prefix is expected at the start of
        /// the id.
        /// </summary>
        public static int GetBotLevel(string botId)
        {
            string numStr = null;
            // The local prefix must be tested first: "locbot2" also contains "bot", and cutting
            // three characters would leave "bot2", which fails to parse and yields 0.
            if (botId.Contains(LOCAL_BOT_BASE_ID))
            {
                numStr = botId.Substring(LOCAL_BOT_BASE_ID.Length);
            }
            else if (botId.Contains(ONLINE_BOT_BASE_ID))
            {
                numStr = botId.Substring(ONLINE_BOT_BASE_ID.Length);
            }

            if (!string.IsNullOrEmpty(numStr) && int.TryParse(numStr, out int botLevel))
            {
                return botLevel;
            }

            return 0;
        }
        public static string GetBotName(bool isLocal, int botLevel)
        {
            return isLocal ? GetLocalBotName(botLevel) : GetOnlineBotName(botLevel);
        }
        private static string GetOnlineBotName(int botLevel)
        {
            // Display name for each online level; levels outside 1 to 6 give null after the
            // assertion.
            switch (botLevel)
            {
                case 1:
                    return "Robby";
                case 2:
                    return "Astro";
                case 3:
                    return "Ava";
                case 4:
                    return "Maria";
                case 5:
                    return "HAL";
                case 6:
                    return "Ash";
                default:
                    AssertTool.ShouldNotBeCalled();
                    return null;
            }
        }
        private static string GetLocalBotName(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return "Débutant";
                case 2:
                    return "Intermédiaire";
                case 3:
                    return "Confirmé";
                case 4:
                    return "Champion";
                default:
                    AssertTool.ShouldNotBeCalled();
                    return null;
            }
        }
        /// <summary>
        /// Recovers both the series and the level from an id, so "locbot1" resolves to the local
        /// level 1 name.
        /// </summary>
        public static string GetBotName(string botId)
        {
            return GetBotName(IsLocal(botId), GetBotLevel(botId));
        }
        private static bool IsLocal(string botId)
        {
            return botId.Contains(LOCAL_BOT_BASE_ID);
        }
        /// <summary>
        /// Any id decoding to a level above 0 counts as a bot; numeric licence ids and
        /// "local_player" decode to 0.
        /// </summary>
        public static bool IsBot(string playerId)
        {
            return GetBotLevel(playerId) > 0;
        }
        /// <summary>
        /// Local room names are the same strings as the local bot names; online rooms have their
        /// own names.
        /// </summary>
        public static string GetBotRoomName(bool isLocal, int botLevel)
        {
            return isLocal ? GetLocalBotRoomName(botLevel) : GetOnlineBotRoomName(botLevel);
        }
        private static string GetOnlineBotRoomName(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return "Planète interdite";
                case 2:
                    return "Planète bleue";
                case 3:
                    return "Ex Machina";
                case 4:
                    return "Metropolis";
                case 5:
                    return "Discovery One";
                case 6:
                    return "Nostromo";
                default:
                    AssertTool.NotImplemented();
                    return null;
            }
        }
        private static string GetLocalBotRoomName(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return "Débutant";
                case 2:
                    return "Intermédiaire";
                case 3:
                    return "Confirmé";
                case 4:
                    return "Champion";
                default:
                    AssertTool.NotImplemented();
                    return null;
            }
        }
        /// <summary>
        /// Reads the shared connector on each access, so the level ranges below follow whatever
        /// connector ConnectorManager holds at call time.
        /// </summary>
        private static ClassicConnector Connector { get => ConnectorManager.Connector; }
        /// <summary>
        /// Reverse lookup by a linear scan over levels 1 up to the connector's maximum for the
        /// series. It returns the first level whose room name matches exactly, and 0 when none
        /// does. The range comes from the connector rather than from GetMaxBotLevel.
        /// </summary>
        public static int GetBotLevelFromRoomName(bool isLocal, string roomName)
        {
            var max = isLocal ? Connector.MaxLocalBotLevel : Connector.MaxOnlineBotLevel;
            for (int i = 1; i <= max; i++)
            {
                if (GetBotRoomName(isLocal, i).Equals(roomName))
                {
                    return i;
                }
            }

            return 0;
        }
        /// <summary>
        /// Vocabulary level per bot, read from per-series tables; levels outside a table fall back
        /// to ADULT after the AssertTool report.
        /// </summary>
        public static VocLevel GetBotVocLevel(bool isLocal, int botLevel)
        {
            return isLocal ? GetLocalBotVocLevel(botLevel) : GetOnlineBotVocLevel(botLevel);
        }
        private static VocLevel GetOnlineBotVocLevel(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return VocLevel.TEENAGER;
                case 2:
                    return VocLevel.CHILD;
                case 3:
                    return VocLevel.TEENAGER;
                case 4:
                case 5:
                case 6:
                    return VocLevel.ADULT;
                default:
                    AssertTool.NotImplemented();
                    return VocLevel.ADULT;
            }
        }
        private static VocLevel GetLocalBotVocLevel(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return VocLevel.CHILD;
                case 2:
                    return VocLevel.TEENAGER;
                case 3:
                case 4:
                    return VocLevel.ADULT;
                default:
                    AssertTool.NotImplemented();
                    return VocLevel.ADULT;
            }
        }
        /// <summary>
        /// Integer word level per bot, taken from per-series tables; levels outside a table fall
        /// back to 0.
        /// </summary>
        public static int GetBotWordLevel(bool isLocal, int botLevel)
        {
            return isLocal ? GetLocalBotWordLevel(botLevel) : GetOnlineBotWordLevel(botLevel);
        }
        private static int GetLocalBotWordLevel(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return 1;
                case 2:
                    return 1;
                case 3:
                    return 1;
                case 4:
                    return 0;
                default:
                    AssertTool.NotImplemented();
                    return 0;
            }
        }
        private static int GetOnlineBotWordLevel(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return 3;
                case 2:
                case 3:
                    return 0;
                case 4:
                    return 1;
                case 5:
                case 6:
                    return 0;
                default:
                    AssertTool.NotImplemented();
                    return 0;
            }
        }
        /// <summary>
        /// Returns a nullable colour because each entry is parsed from a hex string through
        /// Colors.TryParseRgbaColor, and unknown levels give null.
        /// </summary>
        public static Color? GetBotColor(bool isLocal, int botLevel)
        {
            return isLocal ? GetLocalBotColor(botLevel) : GetOnlineBotColor(botLevel);
        }
        private static Color? GetLocalBotColor(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return Colors.TryParseRgbaColor("#2B6932");
                case 2:
                    return Colors.TryParseRgbaColor("#806216");
                case 3:
                    return Colors.TryParseRgbaColor("#633A3A");
                case 4:
                    return Colors.TryParseRgbaColor("#262626");
                default:
                    AssertTool.NotImplemented();
                    return null;
            }
        }
        private static Color? GetOnlineBotColor(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return Colors.TryParseRgbaColor("#2B6932");
                case 2:
                    return Colors.TryParseRgbaColor("#52712E");
                case 3:
                    return Colors.TryParseRgbaColor("#806216");
                case 4:
                    return Colors.TryParseRgbaColor("#8A542B");
                case 5:
                    return Colors.TryParseRgbaColor("#633A3A");
                case 6:
                    return Colors.TryParseRgbaColor("#262626");
                default:
                    AssertTool.NotImplemented();
                    return null;
            }
        }
        /// <summary>
        /// Series letter for each local level, with null for any other level after the assertion.
        /// </summary>
        public static string GetLocalBotSeries(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return "C";
                case 2:
                    return "B";
                case 3:
                    return "A";
                case 4:
                    return "J";
                default:
                    AssertTool.ShouldNotBeCalled();
                    return null;
            }
        }
        /// <summary>
        /// Hard-coded top level of each series, matching the last case of the local and online
        /// tables: 4 local, 6 online.
        /// </summary>
        public static int GetMaxBotLevel(bool isLocal)
        {
            if (isLocal)
            {
                return 4;
            }

            return 6;
        }
        /// <summary>
        /// Each entry is written as minutes times 60, so local level 1 gives 20 * 60 = 1200 and
        /// online level 6 gives 3 * 60 = 180; the value falls as the level rises.
        /// </summary>
        public static int GetBotTime(bool isLocal, int botLevel)
        {
            return isLocal ? GetLocalBotTime(botLevel) : GetOnlineBotTime(botLevel);
        }
        private static int GetLocalBotTime(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return 20 * 60;
                case 2:
                    return 15 * 60;
                case 3:
                    return 12 * 60;
                case 4:
                    return 7 * 60;
                default:
                    // Unknown levels report through AssertTool and reuse the 1200 value.
                    AssertTool.ShouldNotBeCalled();
                    return 20 * 60;
            }
        }
        private static int GetOnlineBotTime(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                    return 30 * 60;
                case 2:
                    return 20 * 60;
                case 3:
                    return 15 * 60;
                case 4:
                    return 12 * 60;
                case 5:
                    return 7 * 60;
                case 6:
                    return 3 * 60;
                default:
                    AssertTool.ShouldNotBeCalled();
                    return 20 * 60;
            }
        }
        /// <summary>
        /// Every local level uses GameSettings.DefaultClassicValue, and so do online levels 1 to 5;
        /// only online level 6 gets its own settings instance.
        /// </summary>
        public static GameSettings GetBotGameSettings(bool isLocal, int botLevel)
        {
            return isLocal ? GetLocalBotGameSettings(botLevel) : GetOnlineBotGameSettings(botLevel);
        }
        private static GameSettings GetLocalBotGameSettings(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    return GameSettings.DefaultClassicValue;
                default:
                    AssertTool.ShouldNotBeCalled();
                    return GameSettings.DefaultClassicValue;
            }
        }
        private static GameSettings GetOnlineBotGameSettings(int botLevel)
        {
            switch (botLevel)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    return GameSettings.DefaultClassicValue;
                case 6:
                    return new GameSettings(8, 7, ScrabbleBonusValues.DefaultAllBonusValue);
                default:
                    AssertTool.ShouldNotBeCalled();
                    return GameSettings.DefaultClassicValue;
            }
        }
    }
}
