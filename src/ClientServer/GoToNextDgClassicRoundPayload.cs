/*
 * Combines the next-round data of GoToNextClassicRoundPayload with a round result: player id,
 * word, hand, board indices, letters to switch and forfeiting players, all under rr_-prefixed
 * keys. The new-round fields go to the base constructor and the result fields are set here. As in
 * ClassicRoundEndedPayload, hand and switch letters are flattened to strings and turned back by
 * GetRoundResultHandLetters and LettersToSwitch.
 */
using System.Collections.Generic;

using Board;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	[System.Serializable]
	public class GoToNextDgClassicRoundPayload : GoToNextClassicRoundPayload
	{
		private const string RR_PLAYER_ID_KEY = "rr_player_id";
		private const string RR_WORD_KEY = "rr_word";
		private const string RR_HAND_LETTERS_KEY = "rr_hand_letters";
		private const string RR_LETTERS_ON_BOARD_YET_INDICES_KEY = "rr_letters_on_board_yet_indices";
		private const string RR_LETTERS_TO_SWITCH_KEY = "rr_letters_to_switch";
		private const string RR_FORFEIT_PLAYER_IDS_KEY = "rr_forfeit_players";

		public GoToNextDgClassicRoundPayload(string gameRoomId, int newRoundNum, string playerTurn, string previousPlayerTurn, HandLetters newHandLetters,
		string roundResultPlayerId, OnlineWord roundResultWord, HandLetters roundResultHandLetters,
		List<int> roundResultLettersOnBoardYetIndices, IEnumerable<char> roundResultLettersToSwitch, IEnumerable<string> roundResultForfeitPlayerIds) :
		base(gameRoomId, newRoundNum, playerTurn, previousPlayerTurn, newHandLetters)
		{
			this.RoundResultPlayerId = roundResultPlayerId;
			this.RoundResultWord = roundResultWord;
			// A null result hand and null switch letters stay null, unlike the new hand, which the
			// base calls ToString on.
			this.RoundResultHandLettersStr = roundResultHandLetters != null ? roundResultHandLetters.ToString() : null;
			this.RoundResultLettersOnBoardYetIndices = roundResultLettersOnBoardYetIndices;
			// Chars are concatenated with no separator: ['E','S'] becomes "ES".
			this.RoundResultLettersToSwitchStr = roundResultLettersToSwitch != null ? string.Join("", roundResultLettersToSwitch) : null;
			this.RoundResultForfeitPlayerIds = roundResultForfeitPlayerIds;
		}

		[JsonConstructor]
		public GoToNextDgClassicRoundPayload(string payloadJson) : base(payloadJson)
		{
			// The result keys are read here after the base has parsed the next-round fields from
			// the same text; keys read with ToObject must be present.
			JObject json = JObject.Parse(payloadJson);
			this.RoundResultPlayerId = (string)json[RR_PLAYER_ID_KEY];
			this.RoundResultWord = json[RR_WORD_KEY].ToObject<OnlineWord>();
			this.RoundResultHandLettersStr = (string)json[RR_HAND_LETTERS_KEY];
			this.RoundResultLettersOnBoardYetIndices = json[RR_LETTERS_ON_BOARD_YET_INDICES_KEY].ToObject<List<int>>();
			this.RoundResultLettersToSwitchStr = (string)json[RR_LETTERS_TO_SWITCH_KEY];
			this.RoundResultForfeitPlayerIds = json[RR_FORFEIT_PLAYER_IDS_KEY].ToObject<IEnumerable<string>>();
		}

		[JsonProperty(RR_PLAYER_ID_KEY)]
		public string RoundResultPlayerId { get; set; }

		[JsonProperty(RR_WORD_KEY)]
		public OnlineWord RoundResultWord { get; set; }

		[JsonProperty(RR_LETTERS_ON_BOARD_YET_INDICES_KEY)]
		public List<int> RoundResultLettersOnBoardYetIndices { get; set; }

		[JsonProperty(RR_LETTERS_TO_SWITCH_KEY)]
		public string RoundResultLettersToSwitchStr { get; set; }

		[JsonProperty(RR_FORFEIT_PLAYER_IDS_KEY)]
		public IEnumerable<string> RoundResultForfeitPlayerIds { get; set; }

		[JsonProperty(RR_HAND_LETTERS_KEY)]
		public string RoundResultHandLettersStr { get; set; }

		public HandLetters GetRoundResultHandLetters(int maxPulledLettersNumber)
		{
			// The pull limit comes from the caller because the stored string does not include it.
			return new HandLetters(this.RoundResultHandLettersStr, maxPulledLettersNumber);
		}

		[JsonIgnore]
		public IEnumerable<char> LettersToSwitch => RoundResultLettersToSwitchStr;
	}
}
