/*
 * Abstract base shared by the classic room-creation payloads. It fixes the player type to
 * ClassicOnlinePlayer and forwards every constructor argument unchanged to CreateRoomPayload. The
 * value constructor defaults botLevel to 0. The JSON constructor hands the raw text to the base,
 * which reads the common fields.
 */
using Game;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [Serializable]
    public abstract class CreateClassicBaseRoomPayload : CreateRoomPayload<ClassicOnlinePlayer>
    {
        public CreateClassicBaseRoomPayload(string roomName, GameSettings gameSettings, ChronoOptions chronoOptions, bool isJokerGame,
            int odsNum, IEnumerable<ClassicOnlinePlayer> playersToInvite, int botLevel = 0)
            : base(roomName, gameSettings, chronoOptions, isJokerGame, odsNum, playersToInvite, botLevel)
        {
        }

        [JsonConstructor]
        public CreateClassicBaseRoomPayload(string payloadJson) : base(payloadJson)
        {
            JObject.Parse(payloadJson);
        }
    }
}
