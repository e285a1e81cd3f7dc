/*
 * Reports whether a round was contested, next to RoundNumPayload's room id and round number. The
 * JSON constructor's bool cast needs contested to be present and non-null, and throws otherwise.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class ClassicContestResultPayload : RoundNumPayload
	{
		private const string CONTESTED_KEY = "contested";

		public ClassicContestResultPayload(string gameRoomId, int roundNum, bool contested) : base(gameRoomId, roundNum)
		{
			this.Contested = contested;
		}

		[JsonConstructor]
		public ClassicContestResultPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.Contested = (bool)json[CONTESTED_KEY];
		}

		[JsonProperty(CONTESTED_KEY)]
		public bool Contested { get; set; }
	}
}
