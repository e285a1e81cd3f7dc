/*
 * Carries the persistent player infos of PersistentGamePlayersInfosPayload to start a game, adding
 * no fields and no room id.
 */
namespace ClientServer {
    using System;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    [Serializable]
    public class StartGamePayload<Op> : PersistentGamePlayersInfosPayload<Op> where Op : OnlinePlayer
    {
        public StartGamePayload(IEnumerable<PersistentPlayerInfo<Op>> persistentGamePlayersInfos) : base(persistentGamePlayersInfos) {}
        
        [JsonConstructor]
        public StartGamePayload(string payloadJson) : base(payloadJson) {}
    }
}
