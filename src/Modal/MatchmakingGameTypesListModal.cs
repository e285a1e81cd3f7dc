/*
 * Lists the available matchmaking game styles, one item per settings entry, with a button to
 * create a new game instead. InitAndDisplay stores the settings and builds the items before
 * showing the modal.
 */
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Tools;
using UnityEngine;

namespace Modal
{
    public class MatchmakingGameTypesListModal : AskModal
    {
        public GameObject matchmakingGameItemLayoutPrefab;
        public GameObject matchmakingGameItemsLayout;

        private IEnumerable<MatchmakingGameSettings> GamesSettings { get; set; }

        public void InitAndDisplay(IEnumerable<MatchmakingGameSettings> gamesSettings)
        {
            GamesSettings = gamesSettings;
            InitUi();
            InitAndDisplay("Styles de partie disponibles", null, "Créer une nouvelle partie", NewGameButtonClicked);
        }

        private void InitUi()
        {
            InitList();
        }

        private void InitList()
        {
            // The settings must not be empty; old items are destroyed before new ones are added.
            AssertTool.AssertIsTrue(GamesSettings.Any());
            ClearContent();
            foreach (var gameSettings in GamesSettings)
            {
                InstantiateTool.InstantiatePrefab<MatchmakingGameItemLayout>(matchmakingGameItemLayoutPrefab, matchmakingGameItemsLayout)
                    .Init(gameSettings);
            }
        }

        private void ClearContent()
        {
            foreach (Transform child in matchmakingGameItemsLayout.transform)
            {
                Destroy(child.gameObject);
            }
        }

        private void NewGameButtonClicked()
        {
            // Any open game-start modal is closed first, then the matchmaking start modal opens
            // and this modal closes.
            if (ModalsManager.IsGameStartModalDisplayed)
            {
                ModalsManager.GameStartModal.Dismiss();
            }

            ModalsManagerLocator.Get().DisplayMatchmakingGameStartModal(ConnectorManager.Connector.OnlineClient, MatchmakingGameType.ORIGINAL);
            Dismiss();
        }

        protected override float GetScrollableContentHeight()
        {
            var count = GamesSettings.Count();
            // Items are 70 high with 5 between them, plus 4: three items give 210 + 10 + 4 = 224.
            return count * 70 + (count - 1) * 5 + 4;
        }
    }
}
