/*
 * Sends a match's chat history, tagged with its match id, under the "tchat" key.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;
using System.Linq;

namespace ClientServer
{
	public class TchatBackupPayload : MatchIdPayload
	{
		private const string TCHAT_KEY = "tchat";

		public TchatBackupPayload(int matchId, List<TchatLine> tchatLines, bool supportsPreciseTimestamps = false) : base(matchId)
		{
			// Unless the receiver supports precise timestamps, each line is rebuilt with its
			// timestamp parsed again and rewritten to second precision as yyyy-MM-dd HH:mm:ss,
			// keeping the player and the text.
			TchatLines = supportsPreciseTimestamps
				? tchatLines
				: tchatLines.Select(line => new TchatLine(line.PlayerId, DateTools.DateToString(DateTools.ParseTchatTimestamp(line.Timestamp), "yyyy-MM-dd HH:mm:ss"), line.Text)).ToList();
		}

		[JsonConstructor]
		public TchatBackupPayload(string payloadJson) : base(payloadJson)
		{
			JObject dataWrapper = JObject.Parse(payloadJson);
			TchatLines = dataWrapper[TCHAT_KEY].ToObject<List<TchatLine>>();
		}

		[JsonProperty(TCHAT_KEY)]
		public List<TchatLine> TchatLines { get; set; }
	}
}
