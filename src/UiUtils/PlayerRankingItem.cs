/*
 * Plain data for one ranking row: the player's name, an optional rank, the ELO score, and whether
 * the row is the current player.
 */
namespace UiUtils
{
    public class PlayerRankingItem
    {
        public PlayerRankingItem(string fullName, int? rank, int elo, bool isMe)
        {
            FullName = fullName;
            Rank = rank;
            Elo = elo;
            IsMe = isMe;
        }

        public string FullName { get; set; }
        public int? Rank { get; set; }
        public int Elo { get; set; }
        public bool DisplayRank => Rank.HasValue;
        public bool IsMe { get; set; }
    }
}
