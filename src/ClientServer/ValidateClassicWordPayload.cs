/*
 * Carries a word with room id and round number from WordPayload, plus a time in milliseconds,
 * LettersOnBoardYetIndices and a list of invalid words. The indices and invalid-words keys match
 * those used by ClassicRoundEndedPayload.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	[System.Serializable]
	public class ValidateClassicWordPayload : WordPayload
	{
		private const string TIME_MS_KEY = "time_ms";
		private const string LETTERS_ON_BOARD_YET_INDICES_KEY = "letters_on_board_yet_indices";
		private const string INVALID_WORDS_KEY = "invalid_words";

		public ValidateClassicWordPayload(string gameRoomId, int roundNum, OnlineWord word,
		List<int> lettersOnBoardYetIndices, int timeMs, List<string> invalidWords) :
		base(gameRoomId, roundNum, word)
		{
			this.TimeMs = timeMs;
			this.LettersOnBoardYetIndices = lettersOnBoardYetIndices;
			this.InvalidWords = invalidWords;
		}

		[JsonConstructor]
		public ValidateClassicWordPayload(string payloadJson) : base(payloadJson)
		{
			// All three keys must be present when parsing: time_ms is cast to int, and the two
			// lists are read with ToObject on their tokens.
			JObject json = JObject.Parse(payloadJson);
			this.TimeMs = (int)json[TIME_MS_KEY];
			this.LettersOnBoardYetIndices = json[LETTERS_ON_BOARD_YET_INDICES_KEY].ToObject<List<int>>();
			this.InvalidWords = json[INVALID_WORDS_KEY].ToObject<List<string>>();
		}

		[JsonProperty(TIME_MS_KEY)]
		public int TimeMs { get; set; }

		[JsonProperty(LETTERS_ON_BOARD_YET_INDICES_KEY)]
		public List<int> LettersOnBoardYetIndices { get; set; }

		[JsonProperty(INVALID_WORDS_KEY)]
		public List<string> InvalidWords { get; set; }
	}
}
