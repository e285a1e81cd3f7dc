/*
 * Maps rows of the "licencies" table to properties, binding each one to a column through the
 * Column attribute. The three key constants hold the same names as the licence, saison and fede
 * columns. TournamentPlayer's constructor copies six of these fields.
 */
using Utils;

namespace Game
{
    [Table("licencies")]
    public class LicensedPlayer
    {
        public const string LicenseNumberKey = "licence";
        public const string SeasonKey = "saison";
        public const string FedeKey = "fede";

        [Column("prenom")] public string FirstName { get; set; }

        [Column("nom")] public string LastName { get; set; }

        [Column("licence")] public string LicenseNumber { get; set; }

        [Column("nom_prenom")] public string FullName { get; set; }

        [Column("serie")] public string Ranking { get; set; }

        [Column("categ")] public string Category { get; set; }

        [Column("fede")] public string Federation { get; set; }

        [Column("club")] public string Club { get; set; }

        [Column("pays")] public string Country { get; set; }

        /// <summary>
        /// Season is the only numeric column; all the others are strings.
        /// </summary>
        [Column("saison")] public int Season { get; set; }
    }
}
