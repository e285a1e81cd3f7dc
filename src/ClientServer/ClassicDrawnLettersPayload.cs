/*
 * Extends ClassicReadyForNextRoundPayload, which already carries room, round number and hand
 * letters, with a player id. The JSON constructor lets the base read hand_letters and then parses
 * again for player_id.
 */
using Board;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace ClientServer
{
	[System.Serializable]
	public class ClassicDrawnLettersPayload : ClassicReadyForNextRoundPayload
	{
		public const string PLAYER_ID_KEY = "player_id";

		public ClassicDrawnLettersPayload(string gameRoomId, string playerId, int roundNum, HandLetters handLetters) : base(gameRoomId, roundNum, handLetters)
		{
			this.PlayerId = playerId;
		}

		[JsonConstructor]
		public ClassicDrawnLettersPayload(string payloadJson): base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.PlayerId = (string)json[PLAYER_ID_KEY];
		}

		[JsonProperty(PLAYER_ID_KEY)]
		public string PlayerId { get; set; }
	}
}
