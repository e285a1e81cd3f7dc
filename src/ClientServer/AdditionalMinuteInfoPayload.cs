/*
 * Adds a player id to the room id and round number kept by RoundNumPayload; the JSON constructor
 * passes the text to the base, then parses it again for player_id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class AdditionalMinuteInfoPayload : RoundNumPayload
	{
		private const string PLAYER_ID_KEY = "player_id";

		public AdditionalMinuteInfoPayload(string gameRoomId, int roundNum, string playerId) : base(gameRoomId, roundNum)
		{
			PlayerId = playerId;
		}

		[JsonConstructor]
		public AdditionalMinuteInfoPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.PlayerId = (string)json[PLAYER_ID_KEY];
		}

		[JsonProperty(PLAYER_ID_KEY)]
		public string PlayerId { get; set; }
	}
}
