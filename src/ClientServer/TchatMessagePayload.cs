/*
 * A chat message in a game room: the sending player and the text, added to the room id held by
 * GameRoomIdPayload.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace ClientServer
{
    [System.Serializable]
    public class TchatMessagePayload : GameRoomIdPayload
    {
        private const string PLAYER_KEY = "player";
        private const string TEXT_KEY = "text";

        /// <summary>
        /// Not serialized and set by neither constructor, so it stays null until something assigns
        /// it.
        /// </summary>
        [JsonIgnore]
        public DateTime? ServerTimestamp { get; set; }

        public TchatMessagePayload(string gameRoomId, OnlinePlayer player, string text) : base(gameRoomId, false)
        {
            Player = player;
            Text = text;
        }

        [JsonConstructor]
        public TchatMessagePayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // The player is read with OnlinePlayer as the requested type, and the text is null if
            // "text" is absent.
            Player = jo[PLAYER_KEY].ToObject<OnlinePlayer>();
            Text = (string)jo[TEXT_KEY];
        }

        [JsonProperty(PLAYER_KEY)]
        public OnlinePlayer Player { get; set; }
        [JsonProperty(TEXT_KEY)]
        public string Text { get; set; }
    }
}
