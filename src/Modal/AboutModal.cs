/*
 * Fills and shows the about dialog. InitAndDisplay builds the title and adds a second action that
 * rechecks the licensees file, but only for a server or an identified licensee. It hands
 * everything to the base ButtonsModal display, then styles the log button on mobile and fills the
 * version, link and log texts. The four click handlers are wired to the serialized buttons, and
 * each one delegates to a PlatformDependant call.
 */
using System;
using ClientServer;
using Managers.MainMenu;
using Platforms;
using TMPro;
using Tools;
using UnityEngine.UI;
using static Tools.TextTool;

namespace Modal
{
    public class AboutModal : ButtonsModal
    {
        public TextMeshProUGUI appVersionText;

        public TextMeshProUGUI classicVersionText;

        public Button webSiteButton;
        public TextMeshProUGUI webSiteButtonText;

        public Button feedbackButton;
        public TextMeshProUGUI feedbackButtonText;

        public Button questionButton;
        public TextMeshProUGUI questionButtonText;

        public Button logButton;
        public TextMeshProUGUI logButtonText;

        public void InitAndDisplay(bool isDebug, Action checkForNewAppVersionAction)
        {
            // isDebug adds a suffix to the title, and the same flag is passed on to the
            // licensees-file check.
            var title = "À propos de ClassiJeu" + (isDebug ? " (DEBUG)" : "");

            string lastListText = null;
            Action secondActionAction = null;
            // When neither condition holds, both the label and the action stay null, so the base
            // display receives no list action.
            if (ConnectorManager.Connector.IsServer || ConnectorManager.Connector.IsLicencieIdentified)
            {
                lastListText = "La liste des licencié(e)s";
                // The lambda captures isDebug and passes true as its first argument each time it
                // runs.
                secondActionAction = () => MainMenuManager.CheckForNewLicenciesFileVersion(true, isDebug);
            }

            InitAndDisplay(title, null, "ClassiJeu", lastListText, checkForNewAppVersionAction, secondActionAction);

            // Background colors for mobiles
            if (PlatformTool.IsMobile)
            {
                // Only the log button gets explicit mobile colors here; the other buttons are left
                // to the base display.
                InitMobileButtonStyle(logButton, logButtonText, Colors.MobileNeutralDialogButtonBackgroundColor, Colors.DefaultTextColor, false);
            }

            // This runs after the base display, so fonts, texts and visibility are applied to the
            // already initialized dialog.
            InitTextsAndButtons();
        }

        private void InitTextsAndButtons()
        {
            appVersionText.font = GetFontAsset(DefaultPlainTextFontType);
            classicVersionText.font = GetFontAsset(DefaultPlainTextFontType);
            webSiteButtonText.font = GetFontAsset(DefaultPlainTextFontType);
            feedbackButtonText.font = GetFontAsset(DefaultPlainTextFontType);
            questionButtonText.font = GetFontAsset(DefaultPlainTextFontType);
            // The log label alone uses the fancy font; every other text here uses the plain one.
            logButtonText.font = GetFontAsset(DefaultFancyFontType);

            // The app version comes from the platform layer at runtime, while the network version
            // below is a fixed string.
            appVersionText.text = MakeBold("Version : //" + PlatformDependant.Get().AppFullVersion + "//");
            classicVersionText.text = MakeBold("Version réseau : //2.8//");
            webSiteButtonText.text = MakeBold("Site web : //www.renneto.example/logiciels.php//");
            feedbackButtonText.text = MakeBold("Un problème ? Une suggestion ? Remplissez //le formulaire sur votre fiche//.");
            questionButtonText.text = MakeBold("Une question ? Envoyez un e-mail à //duplitop@renneto.example//.");
            // The network version text is hidden outside desktop builds.
            classicVersionText.gameObject.SetActive(PlatformTool.IsDesktop);
            // Only the feedback text's game object follows the identification state; the button
            // object itself is not toggled here.
            feedbackButtonText.gameObject.SetActive(ConnectorManager.Connector.IsLicencieIdentified);
            logButtonText.text = PlatformTool.IsMobile ? "Envoyer mon log" : "Récupérer mon log";
        }

        public void WebsiteButtonClicked()
        {
            PlatformDependant.OpenWebPage("https://www.renneto.example/logiciels.php");
        }

        public void FeedbackButtonClicked()
        {
            PlatformDependant.OpenWebPage("https://www.renneto.example/mafiche.php?page=duplitop.bugs");
        }

        public void MailButtonClicked()
        {
            PlatformDependant.SendEmailTo("duplitop@renneto.example");
        }

        public void LogButtonClicked()
        {
            PlatformDependant.AskRetrieveAndSendLogFile();
        }

        /// <summary>
        /// This empty override makes pressing Enter do nothing in this dialog.
        /// </summary>
        protected override void EnterKeyPressed()
        {
            // Nothing to do
        }
    }
}
