/*
 * Carries a ranking of PlayerRank entries, whether it is the top ranking, which player asked, and
 * an optional error message; it is built directly or parsed from JSON under the keys below.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	public class PlayersRankingPayload : Payload
	{
		private const string RANKING_KEY = "ranking";
		private const string IS_TOP_RANKING_KEY = "is_top_ranking";
		private const string ASKER_PLAYER_ID_KEY = "asker_player_id";
		private const string ERROR_MESSAGE_KEY = "error";

		public PlayersRankingPayload(List<PlayerRank> ranking, bool isTopRanking, string askerPlayerId, string errorMessage = null)
		{
			Ranking = ranking;
			IsTopRanking = isTopRanking;
			AskerPlayerId = askerPlayerId;
			ErrorMessage = errorMessage;
		}

		[JsonConstructor]
		public PlayersRankingPayload(string payloadJson)
		{
			JObject dataWrapper = JObject.Parse(payloadJson);
			Ranking = dataWrapper[RANKING_KEY].ToObject<List<PlayerRank>>();
			// The bool cast needs "is_top_ranking" to be present and non-null, while the two
			// string fields just become null when missing.
			IsTopRanking = (bool)dataWrapper[IS_TOP_RANKING_KEY];
			AskerPlayerId = (string)dataWrapper[ASKER_PLAYER_ID_KEY];
			ErrorMessage = (string)dataWrapper[ERROR_MESSAGE_KEY];
		}

		[JsonProperty(RANKING_KEY)]
		public List<PlayerRank> Ranking { get; set; }

		[JsonProperty(IS_TOP_RANKING_KEY)]
		public bool IsTopRanking { get; set; }

		[JsonProperty(ASKER_PLAYER_ID_KEY)]
		public string AskerPlayerId { get; set; }

		[JsonProperty(ERROR_MESSAGE_KEY)]
		public string ErrorMessage { get; set; }
	}
}
