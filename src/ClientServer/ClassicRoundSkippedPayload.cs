/*
 * Marks a round as skipped, recording a time in milliseconds and a switching-to-spectate flag
 * alongside room id and round number. The value constructor defaults the flag to false. The JSON
 * constructor casts both keys to non-nullable types, so each must be present.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class ClassicRoundSkippedPayload : RoundNumPayload
	{
		private const string TIME_MS_KEY = "time_ms";
		private const string SWITCHING_TO_SPECTATE_KEY = "switch_spectate";

		public ClassicRoundSkippedPayload(string gameRoomId, int roundNum, int timeMs, bool switchingToSpectate = false) : base(gameRoomId, roundNum)
		{
			this.TimeMs = timeMs;
			this.SwitchingToSpectate = switchingToSpectate;
		}

		[JsonConstructor]
		public ClassicRoundSkippedPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.TimeMs = (int)json[TIME_MS_KEY];
			this.SwitchingToSpectate = (bool)json[SWITCHING_TO_SPECTATE_KEY];
		}

		[JsonProperty(TIME_MS_KEY)]
		public int TimeMs { get; set; }

		[JsonProperty(SWITCHING_TO_SPECTATE_KEY)]
		public bool SwitchingToSpectate { get; set; }
	}
}
