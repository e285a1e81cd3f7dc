/*
 * Shows one button per local bot level, strongest first, and hands the chosen level to the
 * caller's callback. InitAndDisplay builds the buttons before showing the dialog. Closing the
 * modal disconnects from the local server unless a bot button closed it, in which case the
 * connection is kept.
 */
using UnityEngine;
using System;
using Tools;
using ClientServer;

namespace Modal
{
    /// <summary>
    /// ChooseBotModal : an AskModal to choose computer level and start the game
    /// </summary>
    public class ChooseBotModal : AskModal
    {
        public GameObject botButtonsLayout;
        public GameObject botButtonPrefab;

        /// <summary>
        /// A bot button sets this just before Dismiss so that Dismiss skips the local server
        /// disconnection.
        /// </summary>
        private bool PreventDestroyServer { get; set; }

        public void InitAndDisplay(Action<int> botChosenAction)
        {
            InitUi(botChosenAction);
            InitAndDisplay("Choix du robot", GetMessage());
        }

        private static string GetMessage()
        {
            var message = "Choisissez le robot contre lequel vous voulez jouer.";
            if (ConnectorManager.Connector.IsPlayingFreeGames)
                message += "\n\n" + "Vous aurez accès aux deux robots les plus forts en débloquant ClassiJeu.";
            return message;
        }

        private void InitUi(Action<int> botChosenAction)
        {
            var maxBotLevel = ConnectorManager.Connector.MaxLocalBotLevel;
            // Removes the buttons from a previous display so that showing the modal again does not
            // duplicate them.
            ClearBotButtons();
            for (int botLevel = maxBotLevel; botLevel >= 1; botLevel--)
            {
                // In free games the two highest levels are disabled. With a maximum of 5, levels 5
                // and 4 (above 3) are greyed out and levels 3, 2 and 1 stay usable.
                var isButtonEnabled = !(ConnectorManager.Connector.IsPlayingFreeGames && botLevel > maxBotLevel - 2);
                AddBotButton(botLevel, isButtonEnabled, botChosenAction);
            }
        }

        private void ClearBotButtons()
        {
            foreach (Transform buttonTransform in botButtonsLayout.transform)
            {
                Destroy(buttonTransform.gameObject);
            }
        }

        private void AddBotButton(int botLevel, bool isButtonEnabled, Action<int> botChosenAction)
        {
            var button = InstantiateTool.InstantiatePrefab<BotButton>(botButtonPrefab, botButtonsLayout);
            button.Init(botLevel, isButtonEnabled, () => {
                // This must be set before Dismiss, otherwise Dismiss would disconnect from the
                // local server before the callback receives the level.
                PreventDestroyServer = true;
                Dismiss();
                botChosenAction?.Invoke(botLevel);
            });
        }

        public override void Dismiss()
        {
            if (!PreventDestroyServer)
                ConnectorManager.Connector.DisconnectFromLocalServer();
            base.Dismiss();
        }
    }
}
