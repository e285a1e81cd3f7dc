/*
 * Carries the server's reply once a player has connected: the shared connection data from the
 * generic base, plus the Dg list, the live match room id and several flags. The value constructor
 * always sets SupportsTchatReadSync to true and leaves DelayedGamesListUnavailable false. The JSON
 * constructor treats each flag key as optional and falls back to false when it is absent. So a
 * payload without the support key reads back as not supporting read sync, even though every
 * locally built one claims it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Game;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    public class ClassicPlayerConnectionOkPayload : PlayerConnectedPayload<ClassicOnlinePlayer>
    {
        private const string DG_LIST_KEY = "dg_list";
        private const string LIVE_MATCH_IN_PROGRESS_ID_KEY = "live_match_in_progress_id";
        private const string NOTIFICATION_FAST_PATH_KEY = "notification_fast_path";
        private const string DELAYED_GAMES_LIST_LOADING_KEY = "delayed_games_list_loading";
        private const string DELAYED_GAMES_LIST_UNAVAILABLE_KEY = "delayed_games_list_unavailable";
        private const string SUPPORTS_TCHAT_READ_SYNC_KEY = "supports_tchat_read_sync";

        public ClassicPlayerConnectionOkPayload(
            List<ClassicOnlinePlayer> players, IEnumerable<ClassicDgSimpleInfo> dgList, string liveMatchInProgressRoomId,
            bool isMatchEnabled, bool isRankedMatchEnabled, bool isRennetoServerInMaintenance, string infoMessage,
            bool notificationFastPath = false, bool delayedGamesListLoading = false)
            : base(players, isMatchEnabled, isRankedMatchEnabled, isRennetoServerInMaintenance, infoMessage)
        {
            DgList = dgList;
            LiveMatchInProgressRoomId = liveMatchInProgressRoomId;
            // DelayedGamesListUnavailable has no constructor parameter, so payloads built here
            // keep its default false unless the property is set afterwards.
            NotificationFastPath = notificationFastPath;
            DelayedGamesListLoading = delayedGamesListLoading;
            SupportsTchatReadSync = true;
        }

        [JsonConstructor]
        public ClassicPlayerConnectionOkPayload(string payloadJson) : base(payloadJson)
        {
            JObject jsonObject = JObject.Parse(payloadJson);

            // "dg_list" is required: if it is missing, the indexer yields null and ToObject
            // throws.
            DgList = jsonObject[DG_LIST_KEY].ToObject<IEnumerable<ClassicDgSimpleInfo>>();
            // The explicit string cast returns null instead of throwing when the token is null, so
            // a missing room id simply reads as null.
            LiveMatchInProgressRoomId = (string)jsonObject[LIVE_MATCH_IN_PROGRESS_ID_KEY];
            // The same pattern is used for all four flags: a missing key makes ?. produce null,
            // and ?? turns that into false. For example, a payload without
            // "notification_fast_path" gives NotificationFastPath == false.
            NotificationFastPath = jsonObject[NOTIFICATION_FAST_PATH_KEY]?.Value<bool>() ?? false;
            DelayedGamesListLoading = jsonObject[DELAYED_GAMES_LIST_LOADING_KEY]?.Value<bool>() ?? false;
            DelayedGamesListUnavailable = jsonObject[DELAYED_GAMES_LIST_UNAVAILABLE_KEY]?.Value<bool>() ?? false;
            SupportsTchatReadSync = jsonObject[SUPPORTS_TCHAT_READ_SYNC_KEY]?.Value<bool>() ?? false;
        }

        [JsonProperty(DG_LIST_KEY)]
        public IEnumerable<ClassicDgSimpleInfo> DgList { get; set; }

        [JsonProperty(LIVE_MATCH_IN_PROGRESS_ID_KEY)]
        public string LiveMatchInProgressRoomId { get; set; }

        [JsonProperty(NOTIFICATION_FAST_PATH_KEY)]
        public bool NotificationFastPath { get; set; }

        // Enregistrement du fait que le chargement de la liste des dg est en cours.
        [JsonProperty(DELAYED_GAMES_LIST_LOADING_KEY)]
        public bool DelayedGamesListLoading { get; set; }

        // Enregistrement du fait que le chargement de la liste des dg est impossible.
        [JsonProperty(DELAYED_GAMES_LIST_UNAVAILABLE_KEY)]
        public bool DelayedGamesListUnavailable { get; set; }

        [JsonProperty(SUPPORTS_TCHAT_READ_SYNC_KEY)]
        public bool SupportsTchatReadSync { get; set; }
    }
}
