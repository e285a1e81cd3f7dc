/*
 * Carries only a room id and adds no fields to GameRoomIdPayload.
 */
namespace ClientServer
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    [Serializable]
    public class SettingsPayload : GameRoomIdPayload
    {
        /// <summary>
        /// The bool is not read; the base always receives false.
        /// </summary>
        public SettingsPayload(string gameRoomId, bool ignored) : base(gameRoomId, false) {}
        
        [JsonConstructor]
        public SettingsPayload(string payloadJson) : base(payloadJson) {}
    }
}
