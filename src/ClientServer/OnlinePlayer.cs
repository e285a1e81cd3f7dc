/*
 * Describes a player in the online mode as exchanged with the server in JSON, with display-name
 * helpers computed from those fields. Whether a player is a bot, an unidentified local player or a
 * licensed player is derived from the id alone. Those checks choose between showing the first name
 * only and showing a full name. Equality and hashing cover the six stored string fields.
 */
using Newtonsoft.Json;

namespace ClientServer
{
    [System.Serializable]
    public class OnlinePlayer : IOnlinePlayer
    {
        public OnlinePlayer() { }
        public OnlinePlayer(string firstName, string lastName, string playerId, string duplicateRanking, string category, string club)
        {
            this.FirstName = firstName;
            this.LastName = lastName;
            this.PlayerId = playerId;
            this.Ranking = duplicateRanking;
            this.Category = category;
            this.Club = club;
        }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// The player id travels under the "license_num" key and doubles as Id.
        /// </summary>
        [JsonProperty("license_num")]
        public string PlayerId { get; set; }

        [JsonProperty("ranking")]
        public string Ranking { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("club")]
        public string Club { get; set; }

        [JsonIgnore]
        public string Id { get { return PlayerId; } }

        /// <summary>
        /// Bots and the unidentified local player show only the first name; others get "First
        /// Last", and the inverted form below gives "Last First".
        /// </summary>
        [JsonIgnore]
        public virtual string CompleteName
        {
            get
            {
                return IsBot || IsUnidentifiedLocalPlayer ? FirstName : $"{FirstName} {LastName}";
            }
        }
        [JsonIgnore]
        public virtual string CompleteInvertedName
        {
            get
            {
                return IsBot || IsUnidentifiedLocalPlayer ? FirstName : $"{LastName} {FirstName}";
            }
        }
        [JsonIgnore]
        public virtual string TruncatedName
        {
            get
            {
                return GetTruncatedName(FirstName, LastName, IsBot || IsUnidentifiedLocalPlayer, IsNotLicencie);
            }
        }

        [JsonIgnore]
        public bool IsNotLicencie { get => !IsPlayerLicencie(PlayerId); }

        /// <summary>
        /// For a real player, first name "Alex" and last name "Brown" give "A. Brown". The first
        /// character is indexed directly, so a null or empty first name throws unless the
        /// bot-or-unidentified flag is set.
        /// </summary>
        public static string GetTruncatedName(string firstName, string lastName, bool isBotOrUnidentified, bool isNotLicencie)
        {
            return isBotOrUnidentified ? firstName : $"{firstName[0]}. {lastName}";
        }
        [JsonIgnore]
        public bool IsBot { get => OnlineBotHelper.IsBot(Id); }

        /// <summary>
        /// The literal "local_player" marks a local player without an identity.
        /// </summary>
        [JsonIgnore]
        public bool IsUnidentifiedLocalPlayer { get => "local_player".Equals(Id); }

        [JsonIgnore]
        public virtual string RankStr { get => Ranking; }

        [JsonIgnore]
        public virtual bool IsVirtualPlayer { get => false; }

        /// <summary>
        /// A player counts as licensed when the id parses as a long, so "123456" is licensed while
        /// "bot3" and "local_player" are not.
        /// </summary>
        public static bool IsPlayerLicencie(string playerId)
        {
            return long.TryParse(playerId, out _);
        }

        /// <summary>
        /// Compares all six string fields with string.Equals, so a null field compares without
        /// throwing. GetHashCode uses the same fields, keeping the two
        /// consistent.
        /// </summary>
        public override bool Equals(object o)
        {
            // Reference check first; the exact-type test below means an instance of a derived
            // class never equals a plain OnlinePlayer.
            if (this == o)
            {
                return true;
            }

            if (o == null || GetType() != o.GetType())
            {
                return false;
            }

            OnlinePlayer that = (OnlinePlayer)o;

            if (!(string.Equals(FirstName, that.FirstName)))
            {
                return false;
            }

            if (!(string.Equals(LastName, that.LastName)))
            {
                return false;
            }

            if (!(string.Equals(PlayerId, that.PlayerId)))
            {
                return false;
            }

            if (!(string.Equals(Ranking, that.Ranking)))
            {
                return false;
            }

            if (!(string.Equals(Category, that.Category)))
            {
                return false;
            }

            if (!(string.Equals(Club, that.Club)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Folds the same six fields as Equals with the multiplier 31, using 0 for a null field, so
        /// equal players hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int result = FirstName?.GetHashCode() ?? 0;
            result = 31 * result + (LastName?.GetHashCode() ?? 0);
            result = 31 * result + (PlayerId?.GetHashCode() ?? 0);
            result = 31 * result + (Ranking?.GetHashCode() ?? 0);
            result = 31 * result + (Category?.GetHashCode() ?? 0);
            result = 31 * result + (Club?.GetHashCode() ?? 0);
            return result;
        }

        /// <summary>
        /// A missing rating shows as "NC"; a value such as 1520 shows as "1520".
        /// </summary>
        public static string GetRankStr(int? elo)
        {
            return elo == null ? "NC" : elo.ToString();
        }
    }
}
