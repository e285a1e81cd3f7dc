/*
 * Fills a popup's text with the spectators' truncated names, one per line; Trim removes the last
 * newline, and an empty list gives empty text.
 */
using ClientServer;
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace UiUtils
{
	public class SpecsPopup : MobilePopup
	{
		public TMP_Text playersText;

		public void UpdatePlayers(List<ClassicOnlinePlayer> specs)
		{
			string playersTextStr = specs.Aggregate("", (current, spec) => current + spec.TruncatedName + "\n").Trim();
			playersText.text = playersTextStr;
		}
	}
}
