/*
 * Gathers the fixed values of the classic game mode: app identity, chrono and alarm defaults, the
 * subscription price text, server ports, lookup limits, room sizes and scheduling intervals. Most
 * entries are compile-time constants. The rest are static readonly fields computed once, when the
 * class is first used. Some of these come from the default and custom ClassicTimeSettings, and the
 * two ports come through GetPort.
 */
namespace Classic.utils {
    using System;
    using System.Globalization;
    using Game;
    using Tools;

    public static class ClassicConstants {
        public const string ClassicVersion = "2.8";
        public const string AppName = "ClassiJeu";
        public const string OnlineModeLogIdentifier = "CLASSIC";
        public const string RennetoMaintenanceNotice = "Les parties en ligne (en direct ou en différé) sont indisponibles pendant la maintenance.";

        public const bool DEFAULT_CHRONO_OPTIONS_IS_FIRST_ALARM_ENABLED = true;
        public const bool DEFAULT_CHRONO_OPTIONS_IS_SECOND_ALARM_ENABLED = true;
        public const bool DEFAULT_CUSTOM_CHRONO_OPTIONS_IS_FIRST_ALARM_ENABLED = true;
        public const bool DEFAULT_CUSTOM_CHRONO_OPTIONS_IS_SECOND_ALARM_ENABLED = true;
        public const bool DEFAULT_CUSTOM_TIME_SETTINGS_IS_CHRONO_ENABLED = true;

        /// <summary>
        /// Because this is a const, TimeTool.MIN_TO_MS must also be a compile-time constant. The
        /// same holds for the other TimeTool products used in const fields below.
        /// </summary>
        public const int ADDITIONAL_MINUTE_TIME_MS = TimeTool.MIN_TO_MS;
        public const int MAX_CONNECTION_DAYS_NUMBER_DG = 45;
        public const float ANNUAL_SUB_PRICE = 4.99f;
        public const int KEEP_ALIVE_MESSAGES_FREQUENCY_MS = 5 * TimeTool.SEC_TO_MS;

        /// <summary>
        /// Static field initializers run in the order they appear, so these two sources must stay
        /// above the fields derived from them. If they were moved below, the derived fields would
        /// read them before they are set.
        /// </summary>
        private static readonly ClassicTimeSettings DefaultChronoOptionsClassicTimeSettings = ClassicTimeSettings.DefaultValue;
        private static readonly ClassicTimeSettings DefaultCustomChronoOptionsClassicTimeSettings = ClassicTimeSettings.BuildCustomDefault();

        public static readonly int DefaultTimeSettingsPlayerTime = DefaultChronoOptionsClassicTimeSettings.PlayerTime;
        public static readonly int DefaultCustomTimeSettingsPlayerTime = DefaultCustomChronoOptionsClassicTimeSettings.PlayerTime;

        /// <summary>
        /// Turns an alert offset counted back from the end of the player time into a position
        /// counted from the start. For example, a player time of 1200 with an AlertTimeFromEnd of
        /// 300 gives 900.
        /// </summary>
        public static readonly int DefaultChronoOptionsAlarmTime = DefaultTimeSettingsPlayerTime - DefaultChronoOptionsClassicTimeSettings.AlertTimeFromEnd;
        public static readonly int DefaultCustomChronoOptionsAlarmTime = DefaultCustomTimeSettingsPlayerTime - DefaultCustomChronoOptionsClassicTimeSettings.AlertTimeFromEnd;

        /// <summary>
        /// Formatting with the French culture makes the decimal separator a comma, so 4.99 becomes
        /// "4,99 € / an".
        /// </summary>
        public static readonly string SubPriceStr = ANNUAL_SUB_PRICE.ToString("0.00", CultureInfo.GetCultureInfo("fr-FR")) + " € / an";

        /// <summary>
        /// GetPort is a method, so it can be called here even though it is declared further down.
        /// Production1 resolves to 1245 and Test1 to 1247.
        /// </summary>
        public static readonly int DefaultServerPort = GetPort(ClassicOptions.Port.Production1);
        public static readonly int TestServerPort = GetPort(ClassicOptions.Port.Test1);

        public const int LICENSED_PLAYER_LOOKUP_MAX_CONCURRENCY = 4;
        /// <summary>
        /// 1 * 1000 is 1000 ms, or one second, written without TimeTool, unlike the neighbouring
        /// timeouts.
        /// </summary>
        public const int LICENSED_PLAYER_LOOKUP_GATE_TIMEOUT_MS = 1 * 1000;
        public const int LICENSED_PLAYER_LOOKUP_TIMEOUT_MS = 5 * TimeTool.SEC_TO_MS;

        public const bool IS_CLASSIC_DEBUG = false;

        public const string DEFAULT_SERVER_IP_ADDR = "203.0.113.10";
        public const string ContractedAppName = "cj";

        private const bool FORCE_LOCAL_GAME_SERVER = false;
        /// <summary>
        /// Maps each of the four port options to a fixed port number. Any other value of the enum
        /// throws ArgumentOutOfRangeException; during the static initialization above, that would
        /// surface as a TypeInitializationException.
        /// </summary>
        private static int GetPort(ClassicOptions.Port port) {
            switch (port) {
                case ClassicOptions.Port.Production1: {
                    return 1245;
                }
                case ClassicOptions.Port.Production2: {
                    return 1246;
                }
                case ClassicOptions.Port.Test1: {
                    return 1247;
                }
                case ClassicOptions.Port.Test2: {
                    return 1248;
                }
                default: {
                    throw new ArgumentOutOfRangeException(nameof(port), port, null);
                }
            }
        }

        public const int CLASSIC_MIN_PLAYERS_NUMBER = 2;
        public const int GAME_ROOM_MAX_PLAYERS_NUMBER = 2;
        public const int GAME_ROOM_MAX_SPECS_NUMBER = 8;
        public const bool SEND_KEEP_ALIVE_MESSAGES = true;
        public static readonly int ServerCheckIntervalTimeSec = TimeTool.MinToSec(1);
        public static readonly int ServerCheckTimeBetweenTwoAlertsEmailSec = TimeTool.HourToSec(12);
        public static readonly int ServerCheckTimeoutTimeMs = TimeTool.SecToMs(30);
        public const int MAX_TEAMS_NUMBER = 2;
        public const bool REPLAY_DISPLAY_WORD_ON_BOARD = false;
        public const int ADJOURN_TIME_HOURS = 72;
        public const int SCORE_DIFFERENCE_LIMIT = 40;
        public const int TOP_RANKING_PLAYERS_NUMBER_DISPLAYED = 20;
        public const int ALL_ELO_UPDATE_HOUR = 3;
        public const int NEW_BOT_GAME_REQUEST_DELAY_MS = 10 * TimeTool.SEC_TO_MS;
        public const int LOCAL_SERVER_DISCONNECT_GRACE_DELAY_MS = 500;
        public const string LAST_CONNECTION_TIMESTAMP_DB_FILE_NAME = "last_connection_timestamp.db";
        public const int MONTHS_LIMIT_TCHAT_CLEAR = 3;
        public const string NOTIFICATION_TOKENS_DB_FILE_NAME = "notification_tokens.db";

        public const int MAX_DG_IN_PROGRESS_NUMBER = 10;

        public const string PrivateAPIServerKey = "";
    }
}
