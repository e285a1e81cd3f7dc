/*
 * Sends a dictionary from string keys to ClassicSpecPlayerInfo for a room, on top of
 * BaseSpecPlayersInfoPayload. The JSON constructor rebuilds the whole dictionary from
 * spec_players_info with ToObject, so that key must be present.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	[System.Serializable]
	public class ClassicSpecPlayersInfoPayload : BaseSpecPlayersInfoPayload
	{
		private const string SPEC_PLAYERS_INFO_KEY = "spec_players_info";

		public ClassicSpecPlayersInfoPayload(string gameRoomId, Dictionary<string, ClassicSpecPlayerInfo> specPlayersInfo) : base(gameRoomId, false)
		{
			this.SpecPlayersInfo = specPlayersInfo;
		}

		[JsonConstructor]
		public ClassicSpecPlayersInfoPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.SpecPlayersInfo = json[SPEC_PLAYERS_INFO_KEY].ToObject<Dictionary<string, ClassicSpecPlayerInfo>>();
		}

		[JsonProperty(SPEC_PLAYERS_INFO_KEY)]
		public Dictionary<string, ClassicSpecPlayerInfo> SpecPlayersInfo { get; set; }
	}
}
