/*
 * Shows one locked or unlocked picker button titled "Premier tour". Its subtitle names the player
 * who takes the first turn, or "Aléatoire" when none is chosen. Init builds the button and stores
 * the chosen id; UpdateButton later changes the id and subtitle in place without rebuilding. Init
 * must therefore run before UpdateButton or PickerButton, which read the first button.
 */
using ClientServer;
using System;
using System.Linq;

namespace Modal
{
    public class StartingPlayerPickerLayout : CustomPickerLayout
    {
        public CustomPickerButton PickerButton => Buttons.First();
        public string StartingPlayerId { get; private set; }

        public void Init(Action<CustomPickerButton> buttonClicked, ClassicClient client, string startingPlayerId, bool isLocked)
        {
            ClearLayout();
            StartingPlayerId = startingPlayerId;
            var button = Tools.InstantiateTool.InstantiatePrefab<CustomPickerButton>(customPickerButtonPrefab, gameObject);
            button.Init(buttonClicked, "Premier tour", GetStartingPlayerText(client, startingPlayerId), 1, 1, false, true, false, false, false, CustomPickerButton.Height.High);
            // The button starts unchecked; isLocked alone decides whether the user can interact
            // with it.
            button.UpdateState(false, isLocked);
            AddButton(button);
        }

        private static string GetStartingPlayerText(ClassicClient client, string startingPlayerId)
        {
            // A null id means a random starting player; any other id is looked up through the
            // client to get the player's shortened name.
            return startingPlayerId == null ? "Aléatoire" : client.GetGenericOnlinePlayerFromId(startingPlayerId).TruncatedName;
        }

        public void UpdateButton(ClassicClient client, string startingPlayerId)
        {
            StartingPlayerId = startingPlayerId;
            PickerButton.UpdateSubtitle(GetStartingPlayerText(client, startingPlayerId));
        }
    }
}
