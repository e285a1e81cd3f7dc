/*
 * Carries a player id with the room id from GameRoomIdPayload; unlike
 * AskCancelAdjournOrNewGamePayload it has no round number. When parsing, a missing player_id
 * leaves PlayerId null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class DeclineCancelAdjournOrNewGamePayload : GameRoomIdPayload
	{
		private const string PLAYER_ID_KEY = "player_id";

		public DeclineCancelAdjournOrNewGamePayload(string gameRoomId, string playerId) : base(gameRoomId, false)
		{
			PlayerId = playerId;
		}

		[JsonConstructor]
		public DeclineCancelAdjournOrNewGamePayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.PlayerId = (string)json[PLAYER_ID_KEY];
		}

		[JsonProperty(PLAYER_ID_KEY)]
		public string PlayerId { get; set; }
	}

}
