/*
 * Requests a ranking with one flag and no room id, since it derives from Payload directly. Parsing
 * needs top_ranking, as the bool cast throws when it is missing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	public class RetrieveRankingPayload : Payload
	{
		private const string TOP_RANKING_KEY = "top_ranking";

		public RetrieveRankingPayload(bool topRanking)
		{
			TopRanking = topRanking;
		}

		[JsonConstructor]
		public RetrieveRankingPayload(string payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);

			TopRanking = (bool)json[TOP_RANKING_KEY];
		}

		[JsonProperty(TOP_RANKING_KEY)]
		public bool TopRanking { get; set; }
	}
}
