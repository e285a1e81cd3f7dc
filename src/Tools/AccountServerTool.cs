/*
 * Sends account actions (logins, logout, account creation, email resends and the free-game count)
 * to one server endpoint as form POSTs. All of them go through SendAndHandlePostRequest. It adds
 * the global API parameters, posts the form, and reduces the JSON reply to a pair of error text
 * (null on success) and the parsed object. Request exceptions are caught and turned into messages,
 * so public methods report failure as an error string. The not-licencie login stores the returned
 * token per identifier in player prefs, the licencie login hands its token to FileTool, and a
 * successful not-licencie logout clears the per-identifier token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Platforms;
using Utils;
using Newtonsoft.Json.Linq;
using ClientServer;

namespace Tools
{
    public static class AccountServerTool
    {
        /// <summary>
        /// Relative path that SendPostRequest resolves against the server base address read at each
        /// call.
        /// </summary>
        private const string SUB_URL_API_CLASSIJEU_ACCOUNT = "api/classique/classijeu.client.php";
        /// <summary>
        /// Suffix appended to the identifier by GetNotLicencieJwtKey, so each identifier gets its
        /// own stored token.
        /// </summary>
        private const string STORED_MOBILE_NOT_LICENCIE_JWT_KEY = "stored_mobile_not_licencie_jwt_key";

        /// <summary>
        /// Returns an error message if there has been an error.
        /// Returns null otherwise.
        /// </summary>
        public static async Task<Pair<string, Pair<string, string>>> TryLoginAsNotLicencie(string identifier, string password, string subscriptionId = null, string storeId = null)
        {
            // The result's first item is an error message or null; on success the second item
            // holds first name then last name, taken from the "prenom" and "nom" fields of the
            // reply.
            var urlParams = new Dictionary<string, string>
            {
                { "action", "connexion" },
                { "login", identifier },
                { "mdp", password },
                { "device_type", PlatformDependant.Get().DeviceType },
                { "id_appareil", PlatformDependant.Get().UniqueId },
                { "model", PlatformDependant.Get().DeviceModel }
            };
            
            // The "mhn" device-name field is only added on iOS.
            if (PlatformTool.IsIos)
            {
                urlParams.Add("mhn", PlatformDependant.Get().DeviceName);
            }
            
            // Both ids must be non-blank; if only one is given, neither is sent and the call is a
            // plain login, which is how Subscribe differs from an ordinary login.
            if (!string.IsNullOrWhiteSpace(subscriptionId) && !string.IsNullOrWhiteSpace(storeId))
            {
                urlParams.Add("id_abonnement", subscriptionId);
                urlParams.Add("id_store", storeId);
            }

            var response = await SendAndHandlePostRequest(urlParams);

            // On any request or server error the stored token is left untouched.
            if (response.first != null)
            {
                return new Pair<string, Pair<string, string>>(response.first, null);
            }

            var htmlData = response.second;
            // All three fields must be present, or a fixed message is returned before the token is
            // stored.
            if (!htmlData.TryGetValue("prenom", out var firstName)) { return new Pair<string, Pair<string, string>>("Le serveur n'a pas retourné de prénom.", null); }
            if (!htmlData.TryGetValue("nom", out var lastName)) { return new Pair<string, Pair<string, string>>("Le serveur n'a pas retourné de nom.", null); }
            if (!htmlData.TryGetValue("civilite", out var civilTitleStr)) { return new Pair<string, Pair<string, string>>("Le serveur n'a pas retourné de civilité.", null); }
            if (!string.IsNullOrWhiteSpace((string) civilTitleStr))
            {
                CivilityHelper.GetCivilityFromStr((string) civilTitleStr);
            }

            string jwt = null;
            if (htmlData.TryGetValue("jwt", out var jwtJtoken))
            {
                jwt = (string) jwtJtoken;
            }
            // A missing or whitespace-only token becomes null before it is stored for this
            // identifier.
            jwt = string.IsNullOrWhiteSpace(jwt) ? null : jwt;
            UpdateNotLicencieJwt(identifier, jwt);

            return new Pair<string, Pair<string, string>>(null, new Pair<string, string>((string) firstName, (string) lastName));
        }

        /// <summary>
        /// Called with the token after a successful login and with null after a successful logout.
        /// </summary>
        private static void UpdateNotLicencieJwt(string identifier, string jwt)
        {
            PlayerPrefsTool.SetString(GetNotLicencieJwtKey(identifier), jwt);
        }

        /// <summary>
        /// Returns null when nothing has been stored for this identifier.
        /// </summary>
        public static string GetNotLicencieJwt(string identifier)
        {
            return PlayerPrefsTool.GetString(GetNotLicencieJwtKey(identifier), null);
        }
        
        private static string GetNotLicencieJwtKey(string identifier)
        {
            // For example, identifier "user1" gives the key
            // "user1_stored_mobile_not_licencie_jwt_key".
            return identifier + "_" + STORED_MOBILE_NOT_LICENCIE_JWT_KEY;
        }

        /// <summary>
        /// Returns an error message if there has been an error.
        /// Returns null otherwise.
        /// </summary>
        public static async Task<string> TryLoginAsLicencie(string licenceNumber, string password)
        {
            // Sends the licence number under "licence" instead of "login", and never carries
            // subscription fields.
            var urlParams = new Dictionary<string, string>
            {
                { "action", "connexion" },
                { "licence", licenceNumber },
                { "mdp", password },
                { "device_type", PlatformDependant.Get().DeviceType },
                { "id_appareil", PlatformDependant.Get().UniqueId },
                { "model", PlatformDependant.Get().DeviceModel }
            };

            if (PlatformTool.IsIos)
            {
                urlParams.Add("mhn", PlatformDependant.Get().DeviceName);
            }

            var response = await SendAndHandlePostRequest(urlParams);

            if (response.first != null)
            {
                return response.first;
            }

            var htmlData = response.second;
            string jwt = null;
            // A reply without "jwt" leaves the token null.
            if (htmlData.ContainsKey("jwt"))
            {
                jwt = (string) htmlData["jwt"];
            }
            jwt = string.IsNullOrWhiteSpace(jwt) ? null : jwt;
            // A blank or missing token is passed on as null to FileTool, which keeps it instead of
            // per-identifier player prefs.
            FileTool.Get().UpdateJwt(jwt);

            return null;
        }

        /// <summary>
        /// Returns an error message if there has been an error.
        /// Returns null otherwise.
        /// </summary>
        public static async Task<string> TryCreateAccount(Civility civility, string lastName, string firstName,
            Country country, string email, string password)
        {
            // The country is sent as the ISO code returned by CountryHelper.
            var urlParams = new Dictionary<string, string>
            {
                { "action", "creer_compte" },
                { "email", email },
                { "mdp", password },
                { "nom", lastName },
                { "prenom", firstName },
                { "pays", CountryHelper.GetCountryIsoCode(country) }
            };
            
            // OTHER and EMPTY send no civility field at all.
            if (civility != Civility.OTHER && civility != Civility.EMPTY)
            {
                urlParams.Add("civilite", CivilityHelper.GetServerValueFromCivility(civility));
            }
            
            // Only the error part matters; the body of a successful reply is ignored.
            var errorStr = (await SendAndHandlePostRequest(urlParams)).first;

            return errorStr;
        }

        /// <summary>
        /// Returns an error message if there has been an error.
        /// Returns null otherwise.
        /// </summary>
        public static async Task<string> SendVerificationEmail(string email)
        {
            // Only the error part is returned; a successful reply's body is discarded.
            var errorStr = (await SendAndHandlePostRequest(new Dictionary<string, string>
            {
                { "action", "renvoyer_automail_creation_compte" },
                { "email", email }
            })).first;

            return errorStr;
        }

        /// <summary>
        /// A subscription is a not-licencie login that also carries the subscription and store ids.
        /// </summary>
        private static async Task<Pair<string, Pair<string, string>>> Subscribe(string identifier, string password, string subscriptionId, string storeId)
        {
            return await TryLoginAsNotLicencie(identifier, password, subscriptionId, storeId);
        }

        /// <summary>
        /// Returns 0 if there has been an error.
        /// </summary>
        private static async Task<Pair<string, int>> GetAndStoreFreeGamesPlayedNumber(int? freeGamesPlayedNumber = null)
        {
            // The count is keyed by device id alone, so it works without any login.
            var urlParams = new Dictionary<string, string>
            {
                { "action", "matchs_gratuits" },
                { "id_appareil", PlatformDependant.Get().UniqueId },
            };

            // With a value, the count is reported to the server; without one, the server's current
            // count is only read. For example, NewFreeGameStarted(3) sends "nb_matchs_joues" =
            // "3".
            if (freeGamesPlayedNumber.HasValue)
            {
                urlParams.Add("nb_matchs_joues", freeGamesPlayedNumber.Value.ToString());
            }

            var response = await SendAndHandlePostRequest(urlParams);
            var errorStr = response.first;

            if (errorStr != null)
            {
                return new Pair<string, int>(errorStr, 0);
            }

            // The reply must carry "nb_matchs_joues" as an integer string: "5" gives 5, while
            // "5.0" or a missing field gives the invalid-response message and 0.
            if (!response.second.TryGetValue("nb_matchs_joues", out var gamesPlayedStr))
            {
                return new Pair<string, int>("Le serveur a retourné une réponse invalide.", 0);
            }
            if (!int.TryParse((string) gamesPlayedStr, out var gamesPlayed))
            {
                return new Pair<string, int>("Le serveur a retourné une réponse invalide.", 0);
            }
            
            return new Pair<string, int>(null, gamesPlayed);
        }

        /// <summary>
        /// Shared request path: merge the global parameters, post, then check "ok" and "erreur".
        /// The JObject is returned alongside the error so callers can read extra fields on success.
        /// </summary>
        private static async Task<Pair<string, JObject>> SendAndHandlePostRequest(Dictionary<string, string> urlParams)
        {
            JObject htmlData;
            try
            {
                // ToDictionary throws if a caller's key repeats "pt" or "vcj"; because this is
                // inside the try, that becomes an error message.
                urlParams = urlParams
                    .Concat(ConnectionTool.GetGlobalApiParamsDict)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                ConnectionPerformanceTracker.Mark("account_http_request_started");
                htmlData = await ConnectionTool
                    .SendPostRequest(SUB_URL_API_CLASSIJEU_ACCOUNT, urlParams, trackAccountLoginRequest: true);
                ConnectionPerformanceTracker.Mark("account_http_response_received");
            }
            catch (Exception exception)
            {
                // The mark name carries the exception type, for example
                // "account_http_failed_HttpRequestException".
                ConnectionPerformanceTracker.Mark("account_http_failed_" + exception.GetType().Name);
                // Runs a blocking reachability probe of up to about 3 seconds. If the server
                // answers, the exception's own message is returned; otherwise the generic
                // not-connected message is.
                return new Pair<string, JObject>
                    (ConnectionTool.IsConnectedToTheInternet() ? exception.Message : ConnectionTool.NotConnectedMessage, null);
            }

            // SendPostRequest returns null when the body is not a parsable JSON object.
            if (htmlData == null)
            {
                return new Pair<string, JObject>("Le serveur a retourné une réponse vide.", htmlData);
            }
            // "ok" must exist and parse with bool.TryParse: a JSON true or the string "true" (any
            // case) passes, while "1" gives the invalid-response message.
            if (!htmlData.TryGetValue("ok", out var okStr))
            {
                return new Pair<string, JObject>("Le serveur a retourné une réponse invalide.", htmlData);
            }
            if (!bool.TryParse((string) okStr, out var ok))
            {
                return new Pair<string, JObject>("Le serveur a retourné une réponse invalide.", htmlData);
            }
            
            // When "ok" is false, the server's "erreur" text is returned, or the generic message
            // if it is missing or empty.
            if (!ok)
            {
                if (!htmlData.TryGetValue("erreur", out var erreurStr))
                {
                    return new Pair<string, JObject>("Le serveur a retourné une réponse invalide.", htmlData);
                }

                var errorStr = (string)erreurStr;
                return new Pair<string, JObject>(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr, htmlData);
            }
            
            // The only path that returns a null error.
            return new Pair<string, JObject>(null, htmlData);
        }

        /// <summary>
        /// Returns an error message if there has been an error.
        /// Returns null otherwise.
        /// </summary>
        public static async Task<Pair<string, Pair<string, string>>> SubscriptionPurchased(string identifier, string password, string subscriptionId, string storeId)
        {
            // Without a not-licencie session, a fixed message is returned and no request is sent.
            if (ConnectorManager.Connector.IsNotLicencieIdentified)
            {
                return await Subscribe(identifier, password, subscriptionId, storeId);
            }
            return new Pair<string, Pair<string, string>>("Vous devez être connecté(e) à votre compte pour pouvoir vous abonner.", null);
        }

        /// <summary>
        /// Returns 0 if there has been an error.
        /// </summary>
        public static async Task<Pair<string, int>> NewFreeGameStarted(int freeGamesPlayedNumber)
        {
            return await GetAndStoreFreeGamesPlayedNumber(freeGamesPlayedNumber);
        }
        
        /// <summary>
        /// Returns 0 if there has been an error.
        /// </summary>
        public static async Task<Pair<string, int>> GetFreeGamesPlayedNumber()
        {
            return await GetAndStoreFreeGamesPlayedNumber();
        }

        /// <summary>
        /// Returns an error message if there has been an error.
        /// Returns null otherwise.
        /// </summary>
        public static async Task<string> TryLogout(string identifier, bool isLicencie)
        {
            // Licencie logouts send no request and always return null here.
            string erreur = null;
            if (!isLicencie)
            {
                erreur = (await SendAndHandlePostRequest(new Dictionary<string, string>
                {
                    { "action", "deconnexion" },
                    { "login", identifier },
                    { "id_appareil", PlatformDependant.Get().UniqueId }
                })).first;

                // The stored token is cleared only after the server confirms the logout.
                if (erreur == null)
                {
                    UpdateNotLicencieJwt(identifier, null);
                }
            }

            return erreur;
        }

        /// <summary>
        /// Returns an error message if there has been an error.
        /// Returns null otherwise.
        /// </summary>
        public static async Task<string> SendReinitPasswordEmail(string email)
        {
            var errorStr = (await SendAndHandlePostRequest(new Dictionary<string, string>
            {
                { "action", "reinitialiser_mdp_compte" },
                { "email", email }
            })).first;

            return errorStr;
        }
    }
}
