/*
 * Describes how a round ended. Besides the word, time and player held by BestTimedWordPayload, it
 * records the hand, board indices, letters to switch, invalid words, time expiry and forfeiting
 * players. The hand and switch letters travel as plain strings, and GetHandLetters and
 * LettersToSwitch turn them back.
 */
using System.Collections.Generic;

using Board;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class ClassicRoundEndedPayload : BestTimedWordPayload
	{
		private const string HAND_LETTERS_KEY = "hand_letters";
		private const string LETTERS_ON_BOARD_YET_INDICES_KEY = "letters_on_board_yet_indices";
		private const string LETTERS_TO_SWITCH_KEY = "letters_to_switch";
		private const string INVALID_WORDS_KEY = "invalid_words";
		private const string HAS_TIME_EXPIRED_KEY = "has_time_expired";
		private const string FORFEIT_PLAYER_IDS_KEY = "forfeit_players";

		public ClassicRoundEndedPayload(string gameRoomId, int roundNum, OnlineWord word, HandLetters handLetters,
		List<int> lettersOnBoardYetIndices, IEnumerable<char> lettersToSwitch, int timeMs, List<string> invalidWords, bool hasTimeExpired,
		IEnumerable<string> forfeitPlayerIds, string playerId) :
		base(gameRoomId, roundNum, word, timeMs, playerId)
		{
			// A null hand stays null rather than becoming an empty string, and GetHandLetters
			// mirrors this by returning null.
			this.HandLettersStr = handLetters != null ? handLetters.ToString() : null;
			this.LettersOnBoardYetIndices = lettersOnBoardYetIndices;
			// Chars are concatenated with no separator, so ['A','E'] becomes "AE"; a null sequence
			// stays null.
			this.LettersToSwitchStr = lettersToSwitch != null ? string.Join("", lettersToSwitch) : null;
			this.InvalidWords = invalidWords;
			this.HasTimeExpired = hasTimeExpired;
			this.ForfeitPlayerIds = forfeitPlayerIds;
		}

		[JsonConstructor]
		public ClassicRoundEndedPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.HandLettersStr = (string)json[HAND_LETTERS_KEY];
			// The string and bool keys are read with casts, while the list keys call ToObject on
			// their tokens, so those keys must be present.
			this.LettersOnBoardYetIndices = json[LETTERS_ON_BOARD_YET_INDICES_KEY].ToObject<List<int>>();
			this.LettersToSwitchStr = (string)json[LETTERS_TO_SWITCH_KEY];
			this.InvalidWords = json[INVALID_WORDS_KEY].ToObject<List<string>>();
			this.HasTimeExpired = (bool)json[HAS_TIME_EXPIRED_KEY];
			this.ForfeitPlayerIds = json[FORFEIT_PLAYER_IDS_KEY].ToObject<IEnumerable<string>>();
		}

		[JsonProperty(HAND_LETTERS_KEY)]
		public string HandLettersStr { get; set; }

		[JsonProperty(LETTERS_ON_BOARD_YET_INDICES_KEY)]
		public List<int> LettersOnBoardYetIndices { get; set; }

		[JsonProperty(LETTERS_TO_SWITCH_KEY)]
		public string LettersToSwitchStr { get; set; }

		[JsonProperty(INVALID_WORDS_KEY)]
		public List<string> InvalidWords { get; set; }

		[JsonProperty(HAS_TIME_EXPIRED_KEY)]
		public bool HasTimeExpired { get; set; }

		[JsonProperty(FORFEIT_PLAYER_IDS_KEY)]
		public IEnumerable<string> ForfeitPlayerIds { get; set; }

		/// <summary>
		/// The string does not carry the pull limit, so the caller supplies maxPulledLettersNumber
		/// to rebuild the hand.
		/// </summary>
		public HandLetters GetHandLetters(int maxPulledLettersNumber)
		{
			return HandLettersStr != null ? new HandLetters(HandLettersStr, maxPulledLettersNumber) : null;
		}

		/// <summary>
		/// A string already enumerates its chars, so "AE" yields 'A' then 'E'; a null string gives
		/// null.
		/// </summary>
		[JsonIgnore]
		public IEnumerable<char> LettersToSwitch => LettersToSwitchStr;
	}
}
