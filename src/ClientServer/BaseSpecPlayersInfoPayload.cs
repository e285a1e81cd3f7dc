/*
 * Payload carrying only a game room id, built from values or from JSON.
 */
namespace ClientServer
{
    using System;
    using Newtonsoft.Json;

    [Serializable]
    public class BaseSpecPlayersInfoPayload : GameRoomIdPayload
    {
        /// <summary>
        /// The bool is never read; it only selects GameRoomIdPayload's protected constructor.
        /// </summary>
        public BaseSpecPlayersInfoPayload(string gameRoomId, bool ignored) : base(gameRoomId, false) {}

        [JsonConstructor]
        public BaseSpecPlayersInfoPayload(string payloadJson) : base(payloadJson) {}
    }
}
