/*
 * Carries the persistent infos of players of type Op as a sequence, with no room id;
 * StartGamePayload reuses it unchanged.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;

    [Serializable]
    public class PersistentGamePlayersInfosPayload<Op> : Payload where Op : OnlinePlayer
    {
        private const string GAME_PLAYERS_INFOS = "game_players_infos";
        
        [JsonProperty(GAME_PLAYERS_INFOS)]
        public IEnumerable<PersistentPlayerInfo<Op>> PersistentGamePlayersInfos { get; set; }
        
        public PersistentGamePlayersInfosPayload(IEnumerable<PersistentPlayerInfo<Op>> persistentGamePlayersInfos)
        {
            PersistentGamePlayersInfos = persistentGamePlayersInfos;
        }
        
        [JsonConstructor]
        public PersistentGamePlayersInfosPayload(string payloadJson)
        {
            var jsonObject                  = JObject.Parse(payloadJson);
            // IEnumerable is not a concrete type, so Json.NET builds a list to fill it; a missing
            // key leaves a null token and the call throws.
            PersistentGamePlayersInfos = jsonObject[GAME_PLAYERS_INFOS].ToObject<IEnumerable<PersistentPlayerInfo<Op>>>();
        }
    }
}
