/*
 * Extends ClassicRoundSkippedPayload with letters to switch, so it also carries a time in
 * milliseconds and a spectate flag that this value constructor leaves false.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	[System.Serializable]
	public class ClassicSwitchLettersPayload : ClassicRoundSkippedPayload
	{
		private const string LETTERS_TO_SWITCH_KEY = "letters_to_switch";

		public ClassicSwitchLettersPayload(string gameRoomId, int roundNum, int timeMs, IEnumerable<char> lettersToSwitch) :
		base(gameRoomId, roundNum, timeMs)
		{
			// Letters are joined with no separator, e.g. ['K','Z'] gives "KZ"; string.Join does
			// not accept a null sequence.
			this.LettersToSwitchStr = string.Join("", lettersToSwitch);
		}

		[JsonConstructor]
		public ClassicSwitchLettersPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.LettersToSwitchStr = (string)json[LETTERS_TO_SWITCH_KEY];
		}

		[JsonProperty(LETTERS_TO_SWITCH_KEY)]
		public string LettersToSwitchStr { get; set; }

		[JsonIgnore]
		public IEnumerable<char> LettersToSwitch => LettersToSwitchStr;
	}
}
