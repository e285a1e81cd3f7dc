/*
 * Sends a hand of letters with RoundNumPayload's room id and round number. Unlike payloads that
 * keep hands as strings, HandLetters is serialized as an object and read back with ToObject, so
 * hand_letters must be present when parsing.
 */
using Board;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	[System.Serializable]
	public class ClassicReadyForNextRoundPayload : RoundNumPayload
	{
		private const string HAND_LETTERS_KEY = "hand_letters";

		public ClassicReadyForNextRoundPayload(string gameRoomId, int roundNum, HandLetters handLetters) : base(gameRoomId, roundNum)
		{
			this.HandLetters = handLetters;
		}

		[JsonConstructor]
		public ClassicReadyForNextRoundPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.HandLetters = json[HAND_LETTERS_KEY].ToObject<HandLetters>();
		}

		[JsonProperty(HAND_LETTERS_KEY)]
		public HandLetters HandLetters { get; set; }
	}
}
