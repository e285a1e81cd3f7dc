/*
 * Shows one retrieved match as a clickable list row with three bold lines: the players with their
 * scores, the match state, and when the match started or was adjourned. Awake wires the button
 * once, and Bind can then be called repeatedly as a pooled row is reused. Clicks raise Clicked
 * with whatever match was bound last. Canceled matches get a non-interactable button and, on
 * desktop, a distinct background colour.
 */
using System;
using ClientServer;
using Game;
using Shaders;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class RetrievedMatchRow : ListViewRow
    {
        public TextMeshProUGUI titleText;
        public TextMeshProUGUI stateText;
        public TextMeshProUGUI infoText;
        public RoundedOutlineEffect backgroundLayoutImage;
        public Button button;

        private IRetrievedBaseClassicMatchInfo Match { get; set; }

        public event Action<IRetrievedBaseClassicMatchInfo> Clicked;

        protected void Awake()
        {
            if (button != null)
            {
                // The lambda reads Match when the click happens, not when it is registered, so a
                // row rebound to another match reports the new one.
                button.onClick.AddListener(() => Clicked?.Invoke(Match));
            }

            if (PlatformTool.IsMobile)
            {
                MobileRoundedBackgroundStyle.ApplyMobileRoundedBackgroundStyle(button,
                    Colors.MainMenuNewButtonBackgroundColor);
            }
        }

        public void Bind(IRetrievedBaseClassicMatchInfo match)
        {
            Match = match;

            // Only CANCELED disables the row; every other state stays clickable.
            var isEnabled = match.State != MatchState.CANCELED;
            button.interactable = isEnabled;

            titleText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            stateText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            infoText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);

            titleText.text = TextTool.MakeBold(GetFirstLineText(match));
            stateText.text = TextTool.MakeBold(GetSecondLineText(match.State));
            infoText.text = TextTool.MakeBold(GetThirdLineText(match));

            // On mobile the background was already styled in Awake, so only desktop recolours it
            // per state.
            if (!PlatformTool.IsMobile)
            {
                backgroundLayoutImage.FillColor = GetBackgroundColor(isEnabled);
            }
        }

        private static string GetFirstLineText(IRetrievedBaseClassicMatchInfo match)
        {
            var text = "";
            for (var i = 0; i < match.Players.Count; i++)
            {
                var playerInfo = match.Players[i];
                // If Scores has fewer entries than Players, missing scores show as 0. Example:
                // players A and B with scores [12] give "//A// (12) vs //B// (0)".
                var score = i < match.Scores.Count ? match.Scores[i] : 0;
                text += (i > 0 ? " vs " : "") + "//" + playerInfo.TruncatedName + "// (" + score + ")";
            }

            text ??= "";
            return text;
        }

        private static string GetSecondLineText(MatchState matchState)
        {
            switch (matchState)
            {
                case MatchState.IN_PROGRESS:
                    return "Match //en cours//";
                case MatchState.ADJOURNED:
                    return "Match //ajourné//";
                case MatchState.ENDED:
                    return "Match terminé";
                case MatchState.CANCELED:
                    return "Match annulé";
                default:
                    // Any state outside these four throws, so Bind fails for it before the third
                    // line is set.
                    throw new ArgumentOutOfRangeException(nameof(matchState), matchState, null);
            }
        }

        private static string GetThirdLineText(IRetrievedBaseClassicMatchInfo match)
        {
            var text = "";

            // The adjournment date is used only when the match is adjourned and has one. Otherwise
            // StartDate is used and must have a value, since .Value on an empty nullable throws.
            var isAdjournedWithAdjournmentDate = match.State == MatchState.ADJOURNED && match.AdjournmentDate != null;
            var dateTime = (isAdjournedWithAdjournmentDate ? match.AdjournmentDate : match.StartDate)!.Value;
            // The "HH'h'mm" pattern renders 14:05 as "14h05".
            text += (isAdjournedWithAdjournmentDate ? "Ajourné" : "Débuté") + " " + DateTools.GetDayText(dateTime)
                                                                               + " à " +
                                                                               DateTools.DateToString(dateTime, "HH'h'mm");

            return text;
        }

        private static Color GetBackgroundColor(bool isEnabled)
        {
            // Disabled (canceled) rows get a fixed pale colour; enabled rows use the main-menu
            // button colour.
            return !isEnabled ? Colors.TryParseRgbaColor("#FFFAEA") : Colors.MainMenuNewButtonBackgroundColor;
        }
    }
}
