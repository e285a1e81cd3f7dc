/*
 * Names a starting player on top of the room id kept by GameRoomIdPayload. Unlike most sibling
 * payloads, the value constructor takes the player id first and the room id second. When parsing,
 * a missing key leaves StartingPlayerId null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	public class ClassicChooseStartingPlayerPayload : GameRoomIdPayload
	{
		private const string STARTING_PLAYER_ID_KEY = "starting_player_id";

		public ClassicChooseStartingPlayerPayload(string startingPlayerId, string gameRoomId) : base(gameRoomId, false)
		{
			StartingPlayerId = startingPlayerId;
		}

		[JsonConstructor]
		public ClassicChooseStartingPlayerPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.StartingPlayerId = (string)json[STARTING_PLAYER_ID_KEY];
		}

		[JsonProperty(STARTING_PLAYER_ID_KEY)]
		public string StartingPlayerId { get; set; }
	}
}
