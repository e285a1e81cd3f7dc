/*
 * On top of room id and round number from GoToNextRoundPayload, it names the current turn, the
 * previous turn and one hand of letters. The hand is sent as a string and rebuilt by
 * GetHandLetters.
 */
using Board;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class GoToNextClassicRoundPayload : GoToNextRoundPayload
	{
		public const string PLAYER_TURN_KEY = "player_turn";
		private const string PREVIOUS_PLAYER_TURN_KEY = "previous_player_turn";
		private const string PLAYERS_LETTERS_KEY = "players_letters";

		public GoToNextClassicRoundPayload(string gameRoomId, int roundNum, string playerTurn, string previousPlayerTurn, HandLetters handLetters) : base(gameRoomId, roundNum)
		{
			this.PlayerTurn = playerTurn;
			this.PreviousPlayerTurn = previousPlayerTurn;
			// handLetters must be non-null here, as ToString is called on it directly; the string
			// goes out under players_letters.
			this.HandLettersStr = handLetters.ToString();
		}

		[JsonConstructor]
		public GoToNextClassicRoundPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.PlayerTurn = (string)json[PLAYER_TURN_KEY];
			this.PreviousPlayerTurn = (string)json[PREVIOUS_PLAYER_TURN_KEY];
			this.HandLettersStr = (string)json[PLAYERS_LETTERS_KEY];
		}

		[JsonProperty(PLAYER_TURN_KEY)]
		public string PlayerTurn { get; set; }

		[JsonProperty(PREVIOUS_PLAYER_TURN_KEY)]
		public string PreviousPlayerTurn { get; set; }

		[JsonProperty(PLAYERS_LETTERS_KEY)]
		public string HandLettersStr { get; set; }

		public HandLetters GetHandLetters(int maxPulledLettersNumber)
		{
			// The pull limit is not in the string, so the caller provides it.
			return new HandLetters(this.HandLettersStr, maxPulledLettersNumber);
		}
	}
}
