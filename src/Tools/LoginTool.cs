/*
 * Checks a license number and password against the server and reports the outcome as a string:
 * null means success, and any other value is a user-facing error message. A stored JWT must exist
 * before any request is made. The credentials are then posted as a form, and the JSON reply is
 * checked step by step.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Tools {
    public abstract class LoginTool {
        private const string SUB_URL_API_LOGIN = "api/mafiche/mdp.verifier.php";

        public static async Task<string> Login(string licenseNumber, string password) {
            AssertTool.AssertIsTrue(!string.IsNullOrEmpty(password));
            string jwt = Tools.FileTool.Get().GetStoredJwt();
            if (jwt == null) {
                return "Le jeton est invalide";
            }

            JObject htmlData = null;
            Utils.Logger.Log("Login... [license = " + licenseNumber + "]");
            string errorMessage = null;
            try {
                Dictionary<string,string> htmlForm = new Dictionary<string,string> {
                    { "licence", licenseNumber },
                    { "mdp", password }
                };
                htmlData = await Tools.ConnectionTool.SendPostRequest(SUB_URL_API_LOGIN, htmlForm, jwt, false);
            } catch(System.Exception ex) {
                // A network failure is reported as the exception text only when the device is
                // online; offline, the shared not-connected message is returned instead.
                errorMessage = Tools.ConnectionTool.IsConnectedToTheInternet()? ex.Message : Tools.ConnectionTool.NotConnectedMessage;
            }

            if(errorMessage != null) {
                return errorMessage;
            }
            if(htmlData == null) {
                return "Le serveur a retourné une réponse vide.";
            }
            if(!htmlData.ContainsKey("ok")) {
                return "Le serveur a retourné une réponse invalide.";
            }
            // bool.TryParse accepts only true/false text (case-insensitive), so an ok value of 1
            // counts as an invalid reply.
            if(!bool.TryParse((string)htmlData["ok"], out bool loginOk)) {
                return "Le serveur a retourné une réponse invalide.";
            }
            // A failed login must carry a non-empty erreur field, which is returned to the caller
            // unchanged.
            if(!loginOk) {
                if(!htmlData.ContainsKey("erreur")) {
                    return "Le serveur a retourné une réponse invalide.";
                }
                string loginError = (string)htmlData["erreur"];
                if(string.IsNullOrEmpty(loginError)) {
                    return "Le serveur a retourné une réponse invalide.";
                }
                return loginError;
            }

            Utils.Logger.Log("Login success");
            return null;
        }
    }
}
