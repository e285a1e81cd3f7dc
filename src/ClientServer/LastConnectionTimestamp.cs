/*
 * Database row in table "last_connection_timestamp", keyed by license number, holding last name,
 * first name and a timestamp kept as a string.
 */
using Utils;

namespace ClientServer
{
    [Table(TABLE_NAME)]
    public class LastConnectionTimestamp
    {
        public const string TABLE_NAME = "last_connection_timestamp";

        public LastConnectionTimestamp(string licenseNumber, string lastName, string firstName, string timestamp)
        {
            LicenseNumber = licenseNumber;
            LastName = lastName;
            FirstName = firstName;
            Timestamp = timestamp;
        }
        /// <summary>
        /// Leaves every column null, for code that fills the row through its setters.
        /// </summary>
        public LastConnectionTimestamp() {}

        [PrimaryKey, Column("license_num")]
        public string LicenseNumber { get; set; }

        [Column("last_name")]
        public string LastName { get; set; }

        [Column("first_name")]
        public string FirstName { get; set; }

        [Column("timestamp")]
        public string Timestamp { get; set; }
    }
}
