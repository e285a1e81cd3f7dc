/*
 * Extends an online player with an optional Elo rating and makes Elo part of equality and hashing.
 * Factory methods build bot players, an anonymous local player and a matchmaking placeholder. The
 * placeholder is recognized by its fixed id and shows a fixed waiting label in place of its names.
 * BuildList helpers convert tournament players or room player infos into this type.
 */
using System.Collections.Generic;
using System.Linq;
using Game;
using Newtonsoft.Json;

namespace ClientServer
{
    [System.Serializable]
    public class ClassicOnlinePlayer : OnlinePlayer
    {
        public const string VIRTUAL_MATCHMAKING_PLAYER_ID = "virtual_mm";
        
        [JsonProperty("elo")]
        public int? Elo { get; set; }
        
       public ClassicOnlinePlayer()
        { }

        public ClassicOnlinePlayer(string firstName, string lastName, string playerId, string duplicateRanking, string category, string club, int? elo) : base(firstName, lastName, playerId, duplicateRanking, category, club)
        {
            Elo = elo;
        }

        public ClassicOnlinePlayer(OnlinePlayer player, int? elo) : this(player.FirstName, player.LastName, player.PlayerId, player.Ranking, player.Category, player.Club, elo)
        { }

        /// <summary>
        /// A tournament player's license number becomes the player id, and no Elo is set.
        /// </summary>
        public ClassicOnlinePlayer(TournamentPlayer player) : this(player.FirstName, player.LastName, player.LicenseNumber, player.Ranking, player.Category, player.Club, null)
        { }

        public static ClassicOnlinePlayer InstantiateBotPlayer(string name, string botId, int? elo)
        {
            // The display name goes in the first-name slot and the bot id becomes the player id;
            // last name, ranking, category and club stay null.
            return new ClassicOnlinePlayer(name, null, botId, null, null, null, elo);
        }

        public static ClassicOnlinePlayer InstantiateUnidentifiedLocalPlayer()
        {
            return new ClassicOnlinePlayer("Vous", null, "local_player", null, null, null, null);
        }

        public static ClassicOnlinePlayer InstantiateMatchmakingPlayer()
        {
            return new ClassicOnlinePlayer(null, null, VIRTUAL_MATCHMAKING_PLAYER_ID, null, null, null, null);
        }

        public override int GetHashCode()
        {
            // A null Elo hashes as 0, so null and 0 share a hash even though Equals tells them
            // apart; that still keeps equal objects hashing alike.
            return 31 * base.GetHashCode() + (Elo ?? 0).GetHashCode();
        }

        public override bool Equals(object o)
        {
            if (!base.Equals(o))
            {
                return false;
            }

            ClassicOnlinePlayer other = (ClassicOnlinePlayer)o;
            // Nullable comparison: two null Elos are equal, while null against any number is not.
            if (Elo != other.Elo)
            {
                return false;
            }

            return true;
        }

        [JsonIgnore]
        public override string RankStr => GetRankStr(Elo);
        
        [JsonIgnore]
        public override string CompleteName => IsVirtualPlayer ? "En attente d'adversaire" : base.CompleteName;
        
        [JsonIgnore]
        public override string CompleteInvertedName => IsVirtualPlayer ? CompleteName : base.CompleteInvertedName;
        
        [JsonIgnore]
        public override string TruncatedName => IsVirtualPlayer ? "En attente d'adversaire" : base.TruncatedName;

        [JsonIgnore]
        public override bool IsVirtualPlayer => PlayerId.Equals(VIRTUAL_MATCHMAKING_PLAYER_ID);

        public static IEnumerable<ClassicOnlinePlayer> BuildList(IEnumerable<TournamentPlayer> tournamentPlayers)
        {
            // Select runs lazily, so each enumeration of the result creates new player objects.
            return tournamentPlayers.Select(player => new ClassicOnlinePlayer(player.FirstName, player.LastName,
                player.LicenseNumber, player.Ranking, player.Category, player.Club, null));
        }
        
        public static IEnumerable<ClassicOnlinePlayer> BuildList(IEnumerable<IRoomPlayerInfo> roomPlayerInfos)
        {
            // Room infos supply their rank string as the ranking and their Elo, while the category
            // is left null.
            return roomPlayerInfos.Select(player => new ClassicOnlinePlayer(player.Player.FirstName, player.Player.LastName,
                player.Player.Id, player.Player.RankStr, null, player.Player.Club, player.Player.Elo));
        }
    }
}
