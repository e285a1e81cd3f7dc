/*
 * Immutable record of a player's id, Elo rating and rank, with get-only properties set once in a
 * constructor.
 */
using Newtonsoft.Json;

namespace ClientServer
{
    [System.Serializable]
    public class PlayerRank
    {
        private const string PLAYER_ID_KEY = "player_id";
        private const string ELO_KEY = "elo";
        private const string RANK_KEY = "rank";


        /// <summary>
        /// Marked for Json.NET, which supplies these parameters from the JSON object when
        /// deserializing.
        /// </summary>
        [JsonConstructor]
        public PlayerRank(string playerId, int elo, int rank)
        {
            PlayerId = playerId;
            Elo = elo;
            Rank = rank;
        }

        /// <summary>
        /// Creates a separate PlayerRank with the same three values; the id string itself is
        /// shared.
        /// </summary>
        public PlayerRank(PlayerRank playerRank) : this(playerRank.PlayerId, playerRank.Elo, playerRank.Rank)
        {
        }


        [JsonProperty(PLAYER_ID_KEY)]
        public string PlayerId { get; }
        [JsonProperty(ELO_KEY)]
        public int Elo { get; }
        [JsonProperty(RANK_KEY)]
        public int Rank { get; }
    }
}
