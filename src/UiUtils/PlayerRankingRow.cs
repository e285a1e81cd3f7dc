/*
 * Fills the three text cells of a ranking row from a PlayerRankingItem, or writes bold column
 * headings for the title row.
 */
using TMPro;
using UnityEngine;
using static Tools.TextTool;

namespace UiUtils
{
    public class PlayerRankingRow : MonoBehaviour
    {
        public TextMeshProUGUI rankText;
        public TextMeshProUGUI eloText;
        public TextMeshProUGUI playerText;
        
        public void Init(PlayerRankingItem playerRank)
        {
            rankText.font = GetFontAsset(DefaultPlainTextFontType, true);
            eloText.font = GetFontAsset(DefaultPlainTextFontType, true);
            playerText.font = GetFontAsset(DefaultPlainTextFontType);
            
            // A missing rank leaves the cell empty, and the current player's name is set in bold.
            rankText.text = playerRank.DisplayRank ? playerRank.Rank.ToString() : "";
            eloText.text = playerRank.Elo.ToString();
            playerText.text = playerRank.IsMe ? WithBoldFont(playerRank.FullName) : playerRank.FullName;
        }
        
        /// <summary>
        /// Only the texts change here; the fonts are left as they are.
        /// </summary>
        public void InitAsTitle()
        {
            rankText.text = WithBoldFont("Rang");
            eloText.text = WithBoldFont("ELO");
            playerText.text = WithBoldFont("Joueur(se)");
        }
    }
}
