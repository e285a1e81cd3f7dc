/*
 * Holds the typed results of backup server requests. Each response carries either data or an
 * ErrorMessage, depending on which constructor built it. On data responses ErrorMessage is null,
 * and on error responses the data members are empty or null. CleanedMatch unpacks a list of player
 * ids whose last entry is the turn index. The match responses turn the players' optional ranks or
 * rank changes into dictionaries keyed by player id.
 */
using System.Collections.Generic;
using System.Linq;
namespace ServerBackup
{
    public class CleanedDgMatchsResponse
    {
        /// <summary>
        /// Filled only by the dictionary constructor, with one CleanedMatch per entry. Under the
        /// error constructor it stays an empty list rather than null.
        /// </summary>
        public List<CleanedMatch> CleanedMatchs { get; } = new List<CleanedMatch>();

        public string ErrorMessage { get; }

        public CleanedDgMatchsResponse(Dictionary<int, List<string>> cleanedMatchs)
        {
            foreach (var pair in cleanedMatchs)
            {
                this.CleanedMatchs.Add(new CleanedMatch(pair.Key, pair.Value));
            }
        }

        public CleanedDgMatchsResponse(string errorMessage)
        {
            this.ErrorMessage = errorMessage;
        }
    }

    public class CleanedMatch
    {
        public int MatchId { get; }

        public List<string> PlayersId { get; }

        public int PlayerTurnIndex { get; }

        public string PlayerIdToPlay => this.PlayersId[this.PlayerTurnIndex];

        /// <summary>
        /// Any turn index other than 1 picks index 1 as the opponent. For example, index 0 gives
        /// PlayersId[1].
        /// </summary>
        public string OpponentPlayerId => this.PlayersId[this.PlayerTurnIndex == 1 ? 0 : 1];

        /// <summary>
        /// Every entry except the last is a player id, and the last entry is the turn index as
        /// text. For ["a", "b", "1"], PlayersId is [a, b] and PlayerTurnIndex is 1, so
        /// PlayerIdToPlay is b and OpponentPlayerId is a. int.Parse throws if the last entry is not
        /// an integer.
        /// </summary>
        public CleanedMatch(int matchId, IReadOnlyList<string> playersIdAndTurnIndex)
        {
            this.MatchId = matchId;
            this.PlayersId = new List<string>();
            for (int i = 0; i < playersIdAndTurnIndex.Count - 1; ++i)
            {
                this.PlayersId.Add(playersIdAndTurnIndex[i]);
            }
            this.PlayerTurnIndex = int.Parse(playersIdAndTurnIndex.Last());
        }
    }

    public class RetrieveRankResponse
    {
        public Dictionary<string, int> PlayersRank { get; }

        public string ErrorMessage { get; }

        public RetrieveRankResponse(Dictionary<string, int> playersRank)
        {
            this.PlayersRank = playersRank;
        }

        public RetrieveRankResponse(string errorMessage)
        {
            this.ErrorMessage = errorMessage;
        }
    }

    public class BaseMatchResponse
    {
        protected string PlayerId1 { get; }

        protected string PlayerId2 { get; }

        private int? PlayerRank1 { get; }

        private int? PlayerRank2 { get; }

        public string ErrorMessage { get; }

        public BaseMatchResponse(string playerId1, string playerId2, int? playerRank1, int? playerRank2)
        {
            this.PlayerId1 = playerId1;
            this.PlayerId2 = playerId2;
            this.PlayerRank1 = playerRank1;
            this.PlayerRank2 = playerRank2;
        }

        public BaseMatchResponse(string errorMessage)
        {
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Built only when both ranks are present, otherwise null, which includes every error
        /// response. For ids p1 and p2 with ranks 1200 and 1150, the result is {p1: 1200, p2:
        /// 1150}. If PlayerId2 is null, only p1's entry is added.
        /// </summary>
        public Dictionary<string, int> PlayersElo
        {
            get
            {
                if (PlayerRank1.HasValue && PlayerRank2.HasValue)
                {
                    Dictionary<string, int> playersElo = new Dictionary<string, int>
                    {
                        { this.PlayerId1, this.PlayerRank1.Value }
                    };
                    if (this.PlayerId2 != null)
                    {
                        playersElo.Add(this.PlayerId2, this.PlayerRank2.Value);
                    }
                    return playersElo;
                }
                return null;
            }
        }
    }

    public class CreateMatchResponse : BaseMatchResponse
    {
        public int MatchId { get; }

        public CreateMatchResponse(int matchId, string playerId1, string playerId2, int? playerRank1, int? playerRank2)
            : base(playerId1, playerId2, playerRank1, playerRank2)
        {
            this.MatchId = matchId;
        }

        public CreateMatchResponse(string errorMessage)
            : base(errorMessage) { }
    }

    public class EndMatchResponse : BaseMatchResponse
    {
        private int? EvolRank1 { get; }

        private int? EvolRank2 { get; }

        /// <summary>
        /// Follows the same rule as PlayersElo but uses the rank changes. Both changes must be
        /// present even when PlayerId2 is null; for example, +12 and -12 give {p1: 12, p2: -12}.
        /// </summary>
        public Dictionary<string, int> PlayersEloEvol
        {
            get
            {
                if (EvolRank1.HasValue && EvolRank2.HasValue)
                {
                    Dictionary<string, int> playersElo = new Dictionary<string, int>
                    {
                        { this.PlayerId1, this.EvolRank1.Value }
                    };
                    if (this.PlayerId2 != null)
                    {
                        playersElo.Add(this.PlayerId2, this.EvolRank2.Value);
                    }
                    return playersElo;
                }
                return null;
            }
        }

        public EndMatchResponse(string playerId1, string playerId2, int? playerRank1, int? playerRank2, int? evolRank1,
            int? evolRank2)
            : base(playerId1, playerId2, playerRank1, playerRank2)
        {
            this.EvolRank1 = evolRank1;
            this.EvolRank2 = evolRank2;
        }

        public EndMatchResponse(string errorMessage)
            : base(errorMessage) { }
    }
}
