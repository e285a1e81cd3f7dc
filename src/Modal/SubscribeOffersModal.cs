/*
 * Shows the subscription offer: a benefits line, a price, a subscribe button and three legal-link
 * buttons. InitAndDisplay restyles the texts, rewires every button from scratch and opens the
 * modal. When in-app purchase is supported, it then starts the purchase manager. From then on,
 * Update polls that manager every frame, so the price label and subscribe button follow its
 * loading, error and busy states.
 */
using Classic.utils;
using Managers.Purchase;
using Platforms;
using TextFontType = Tools.TextTool.FontType;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class SubscribeOffersModal : ButtonsModal
    {
        public TMP_Text benefitsText;
        public TMP_Text[] offerEmphasisTexts = new TMP_Text[] { };
        public TMP_Text priceText;
        public Button subscribeButton;
        public Button licenseButton;
        public Button termsOfUseButton;
        public Button privacyPolicyButton;
        private bool initialized;

        /// <summary>
        /// Polling starts only after InitAndDisplay sets initialized, so the buttons are never
        /// touched before they are wired.
        /// </summary>
        private void Update()
        {
            if (initialized && IapManager.IsSupported)
            {
                RefreshPurchaseAvailability();
            }
        }

        public void InitAndDisplay(bool isExpired, System.Action subscribeAction)
        {
            // Every text in the scroll content is first reset to the plain font; the emphasis
            // texts are restyled afterward, so that any of them under the content keep the fancy
            // font.
            foreach (var text in scrollClamp.content.GetComponentsInChildren<TMP_Text>(true))
            {
                text.font = Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultPlainTextFontType, false);
                text.fontStyle = FontStyles.Normal;
            }
            foreach (var emphasisText in offerEmphasisTexts)
            {
                emphasisText.font = Tools.TextTool.GetFontAsset(Tools.TextTool.DefaultFancyFontType, true);
            }
            benefitsText.text = "Jouez contre d'autres personnes en ligne, sans limite";
            // This static price is shown only when purchases are unsupported; otherwise
            // RefreshPurchaseAvailability overwrites it with the store state.
            priceText.text = ClassicConstants.SubPriceStr;
            // Listeners are removed before adding, so reopening the modal does not stack several
            // callbacks on one click.
            subscribeButton.onClick.RemoveAllListeners();
            subscribeButton.onClick.AddListener(() => { subscribeAction?.Invoke(); });

            licenseButton.onClick.RemoveAllListeners();
            licenseButton.onClick.AddListener(() =>
            {
                PlatformDependant.OpenWebPage($"{Tools.ConnectionTool.RennetoServerBaseUrl}contact.php?page=licence");
            });

            // These calls only set the underlined labels; the click handlers for both buttons are
            // replaced just below.
            InitLegalLink(privacyPolicyButton, "Engagement de confidentialité");
            InitLegalLink(termsOfUseButton, "Conditions d'utilisation");
            termsOfUseButton.onClick.RemoveAllListeners();
            termsOfUseButton.onClick.AddListener(() =>
            {
                PlatformDependant.OpenWebPage("https://www.apple.com/legal/internet-services/itunes/dev/stdeula/");
            });
            privacyPolicyButton.onClick.RemoveAllListeners();
            privacyPolicyButton.onClick.AddListener(() =>
            {
                PlatformDependant.OpenWebPage("https://docs.example/privacy-policy");
            });

            string descriptionText = isExpired ? "Votre abonnement a expiré. Abonnez-vous à nouveau pour retrouver toutes les fonctionnalités de ClassiJeu." : null;

            // Hide default text buttons
            buttonsLayoutTransform.gameObject.SetActive(false);

            InitAndDisplay("Tout débloquer", descriptionText);
            initialized = true;
            if (IapManager.IsSupported)
            {
                IapManagerStatic.Init();
                RefreshPurchaseAvailability();
            }
        }

        /// <summary>
        /// Builds a price label from the load state: the localized yearly price when loaded, a
        /// loading message while loading, and an unavailable message otherwise.
        /// </summary>
        private void RefreshPurchaseAvailability()
        {
            var manager = IapManagerStatic.IapManager;
            if (manager == null) return;
            var priceString = manager.State == IapManager.LoadState.Loaded
                ? (manager.LocalizedAnnualPrice + " / an")
                : (manager.State == IapManager.LoadState.Loading ? "Chargement du tarif…" : "Tarif indisponible");
            // The scroll clamp is refreshed only when the label actually changes, so the per-frame
            // polling does not force a layout pass every frame.
            if (priceText.text != priceString)
            {
                priceText.text = priceString;
                RefreshScrollClamp();
            }
            // Clicks are blocked while a purchase is in progress or the price is still loading. In
            // the error state the button stays clickable and reads "Réessayer".
            subscribeButton.interactable = !manager.IsBusy && manager.State != IapManager.LoadState.Loading;
            subscribeButton.GetComponentInChildren<TMP_Text>(true).text =
                manager.State == IapManager.LoadState.Error ? "Réessayer" : "Je m'abonne";
        }

        private static void InitLegalLink(Button button, string label)
        {
            var buttonText = button.GetComponentInChildren<TMP_Text>(true);
            buttonText.text = label;
            buttonText.fontStyle = FontStyles.Underline;
        }

        protected override float GetScrollableContentHeight()
        {
            // Forces an immediate layout rebuild so the preferred height includes texts changed in
            // this same frame, then adds a 4-unit margin.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(scrollClamp.content);
            return UnityEngine.UI.LayoutUtility.GetPreferredHeight(scrollClamp.content) + 4;
        }
    }
}
