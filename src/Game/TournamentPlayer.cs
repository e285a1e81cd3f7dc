/*
 * Represents a tournament player, mapped to the "joueurs" table and serialized under the same
 * French field names. It is built by copying a LicensedPlayer, from a name and birth year with
 * placeholder licence, ranking and club, or left empty. The placeholders drive the display: an
 * empty ranking counts as level 7 and is left out of the text, and the placeholder licence number
 * is left out too. Equality and the hash cover all six string fields, while the nested comparer
 * orders by last name only.
 */
using TextTool = Tools.TextTool;
using System;
using System.Collections.Generic;
using Utils;
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;
using JsonIgnore = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Game
{
    [System.Serializable, Table("joueurs")]
    public class TournamentPlayer
    {
        private const string DEFAULT_RANKING = "";
        private const string DEFAULT_CLUB = "";
        /// <summary>
        /// ToString hides a licence number equal to this value.
        /// </summary>
        private const string DEFAULT_LICENSE_NUMBER = "0000000";

        /// <summary>
        /// Copies six fields; FullName, Federation, Country and Season are not carried over. The
        /// ranking read from the "serie" column is stored here under "sdup".
        /// </summary>
        public TournamentPlayer(LicensedPlayer licensedPlayer)
        {
            FirstName = licensedPlayer.FirstName;
            LastName = licensedPlayer.LastName;
            LicenseNumber = licensedPlayer.LicenseNumber;
            Ranking = licensedPlayer.Ranking;
            Category = licensedPlayer.Category;
            Club = licensedPlayer.Club;
        }

        /// <summary>
        /// The birth year is stored in Category, and ToString prefixes it with "né en" when
        /// Category has four characters.
        /// </summary>
        public TournamentPlayer(string firstName, string lastName, string birthYear)
        {
            FirstName = firstName;
            LastName = lastName;
            LicenseNumber = DEFAULT_LICENSE_NUMBER;
            Ranking = DEFAULT_RANKING;
            Category = birthYear;
            Club = DEFAULT_CLUB;
        }

        public TournamentPlayer()
        {
        }

        [JsonProperty("prenom"), Column("prenom")]
        public string FirstName { get; set; }
        [JsonProperty("nom"), Column("nom")]
        public string LastName { get; set; }
        [JsonProperty("licence"), Column("licence")]
        public string LicenseNumber { get; set; }
        [JsonProperty("sdup"), Column("sdup")]
        public string Ranking { get; set; }
        [JsonProperty("categ"), Column("categ")]
        public string Category { get; set; }
        [JsonProperty("club"), Column("club")]
        public string Club { get; set; }

        /// <summary>
        /// An empty ranking gives 7; otherwise the first character is parsed as a number, so "3B"
        /// gives 3. A non-digit first character makes int.Parse throw FormatException.
        /// </summary>
        [JsonIgnore]
        public int MainRanking => Ranking.Equals(DEFAULT_RANKING) ? 7 : int.Parse(Ranking[0].ToString());

        [JsonIgnore]
        public string CompleteInvertedName => LastName + " " + FirstName;

        /// <summary>
        /// Example: last name "Last", first name "First", ranking "3B", category "V1" and licence
        /// "1234567" give "//Last First//, 3B, V1 (licence n°1234567)". With the placeholder values
        /// and category "1990", the result is "//Last First//, né en 1990".
        /// </summary>
        public override string ToString()
        {
            return "//" + LastName + " " + FirstName + "//" + (Ranking.Equals(DEFAULT_RANKING) ? "" : ", " + Ranking) + ", " + (Category.Length == 4 ? "né en " + Category : Category)  + (LicenseNumber.Equals(DEFAULT_LICENSE_NUMBER) ? "" : " (licence n°" + LicenseNumber + ")");
        }

        /// <summary>
        /// All six fields must match, compared with string.Equals, which is ordinal and
        /// case-sensitive.
        /// </summary>
        public override bool Equals(object o)
        {
            if (this == o) return true;
            if (o == null || GetType() != o.GetType()) return false;

            TournamentPlayer that = (TournamentPlayer)o;

            if (!FirstName.Equals(that.FirstName)) return false;
            if (!LastName.Equals(that.LastName)) return false;
            if (!LicenseNumber.Equals(that.LicenseNumber)) return false;
            if (!Ranking.Equals(that.Ranking)) return false;
            if (!Category.Equals(that.Category)) return false;
            return Club.Equals(that.Club);
        }

        /// <summary>
        /// Hashes the same six fields Equals compares, combined with a multiplier of 31, so equal
        /// players hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            int result = FirstName.GetHashCode();
            result = 31 * result + LastName.GetHashCode();
            result = 31 * result + LicenseNumber.GetHashCode();
            result = 31 * result + Ranking.GetHashCode();
            result = 31 * result + Category.GetHashCode();
            result = 31 * result + Club.GetHashCode();
            return result;
        }

        /// <summary>
        /// Compares LastName alone with string.CompareTo, which uses the current culture. Two
        /// players with the same last name compare as 0 whatever their other fields.
        /// </summary>
        public class TournamentPlayerComparer : IComparer<TournamentPlayer>
        {
            public int Compare(TournamentPlayer player1, TournamentPlayer player2)
            {
                Tools.AssertTool.AssertNotNull(player1);
                Tools.AssertTool.AssertNotNull(player2);
                return player1.LastName.CompareTo(player2.LastName);
            }
        }
    }
}
