/*
 * Carries a player id along with RoundNumPayload's room id and round number. After the base
 * consumes the JSON, the text is parsed again for player_id; a missing key leaves PlayerId null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class AskCancelAdjournOrNewGamePayload : RoundNumPayload
	{
		private const string PLAYER_ID_KEY = "player_id";

		public AskCancelAdjournOrNewGamePayload(string gameRoomId, int roundNum, string playerId) : base(gameRoomId, roundNum)
		{
			PlayerId = playerId;
		}

		[JsonConstructor]
		public AskCancelAdjournOrNewGamePayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.PlayerId = (string)json[PLAYER_ID_KEY];
		}

		[JsonProperty(PLAYER_ID_KEY)]
		public string PlayerId { get; set; }
	}
}
