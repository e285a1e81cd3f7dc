/*
 * Describes one row of the chat backup table, mapping player id, timestamp text and message text
 * to the columns license_num, timestamp and text. The empty constructor allows building a row
 * through its setters.
 */
using Utils;

namespace ClientServer
{
    [Table(TABLE_NAME)]
    public class TchatLine
    {
        public const string TABLE_NAME = "tchat_backup";

        public TchatLine(string playerId, string timestamp, string text)
        {
            PlayerId = playerId;
            Timestamp = timestamp;
            Text = text;
        }

        public TchatLine()
        { }

        [Column("license_num")] public string PlayerId { get; set; }
        [Column("timestamp")] public string Timestamp { get; set; }
        [Column("text")] public string Text { get; set; }
    }
}
