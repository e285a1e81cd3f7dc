/*
 * Sends a hand of letters with the room id. HandLetters is serialized as an object under
 * hand_letters and read back with ToObject, so that key must be present when parsing.
 */
using Board;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class ReadyToStartGamePayload : GameRoomIdPayload
	{
		private const string HAND_LETTERS_KEY = "hand_letters";

		public ReadyToStartGamePayload(string gameRoomId, HandLetters handLetters) : base(gameRoomId, false)
		{
			this.HandLetters = handLetters;
		}

		[JsonConstructor]
		public ReadyToStartGamePayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.HandLetters = json[HAND_LETTERS_KEY].ToObject<HandLetters>();
		}

		[JsonProperty(HAND_LETTERS_KEY)]
		public HandLetters HandLetters { get; set; }
	}
}
