/*
 * Sends a server-down alert to a web API and logs whether it worked. Run starts
 * SendServerDownAlert and logs its result, and HandleBackupRequest reduces every outcome to null
 * for success or a message describing the failure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tools;
using Utils;

namespace ClientServer
{
    public static class ServerCheckerSendEmail
    {
        /// <summary>
        /// Declared async void, so callers cannot await it and the outcome is seen only in the log.
        /// </summary>
        public static async void Run()
        {
            string errorMessage = await SendServerDownAlert();
            if (string.IsNullOrEmpty(errorMessage))
            {
                Logger.Log($"ServerCheckerSendEmail: email sent");
            }
            else
            {
                Logger.Log($"ServerCheckerSendEmail error: {errorMessage}");
            }
        }

        private static async Task<string> SendServerDownAlert()
        {
            return await HandleBackupRequest(new Dictionary<string, string>
            {
                { "action", "alerte_serveur_down" }
            });
        }

        private static async Task<string> HandleBackupRequest(Dictionary<string, string> urlParams)
        {
            JObject htmlData = null;
            string errorMessage = null;

            try
            {
                // Merges the global API parameters into the request. ToDictionary throws on a
                // duplicate key, and the catch below turns that into an error message like any
                // other request failure.
                urlParams = urlParams.Concat(ConnectionTool.GetGlobalApiParamsDict).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                long timeBefore = StopwatchUtils.CurrentTickTimeMillis();
                htmlData = await ConnectionTool.SendPostRequest("api/classique/classijeu.serveur.php", urlParams);
            }
            catch (Exception e)
            {
                // Reports the exception text only when the device is online; otherwise it returns
                // the generic not-connected message.
                errorMessage = ConnectionTool.IsConnectedToTheInternet() ? e.Message : ConnectionTool.NotConnectedMessage;
            }

            if (errorMessage != null)
            {
                return errorMessage;
            }

            if (htmlData == null)
            {
                return "Le serveur a retourné une réponse vide.";
            }

            if (!htmlData.TryGetValue("ok", out JToken jToken))
            {
                return "Le serveur a retourné une réponse invalide.";
            }

            // The "ok" value is read as text and must parse as a boolean such as true or false;
            // anything else is treated as an invalid response.
            if (!bool.TryParse((string)jToken, out bool isOk))
            {
                return "Le serveur a retourné une réponse invalide.";
            }

            if (!isOk)
            {
                // A failure reply must carry a non-empty "erreur" text, which is returned as is;
                // without it the reply is treated as invalid.
                if (!htmlData.TryGetValue("erreur", out JToken errorToken))
                {
                    return "Le serveur a retourné une réponse invalide.";
                }

                string serverErrorMessage = (string)errorToken;
                return string.IsNullOrEmpty(serverErrorMessage)
                    ? "Le serveur a retourné une réponse invalide."
                    : serverErrorMessage;
            }

            // Null tells Run that the alert was accepted.
            return null;
        }
    }
}
