/*
 * Checks and manages the activation token (a JWT) that gates use of the program. CheckProtection
 * and CheckLicencieOrNotLicencieProtection verify the token's RS256 signature and lifetime against
 * a built-in public key. CheckProtection also reads the JSON "data" claim, which the platform
 * subclass checks through CheckSystemValues. ActivateKey, TryExtendAccessValidation and
 * DeactivateKey call the server and, when it answers "ok", write the returned token through
 * FileTool. Later checks read that same stored token. Every public method returns null on success
 * and a French, user-facing message on failure.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using Platforms.Mac;
using UnityEngine;
using Utils;
using Logger = Utils.Logger;

namespace Tools
{
    public abstract class SecurityTool
    {
        /// <summary>
        /// Cached instance filled on the first Get call and returned by every later call.
        /// </summary>
        private static SecurityTool _securityTool;

        /// <summary>
        /// Values of the "type" field in the token's data claim; CheckProtection and DeactivateKey
        /// branch on them.
        /// </summary>
        private const int VisitorTypeKeyValue = 6;
        private const int LicencieTypeKeyValue = 1;
        private const int ClubTypeKeyValue = 2;

        /// <summary>
        /// RSA public key, given as base64url modulus N and exponent E, used to verify the
        /// signature of every token checked here.
        /// </summary>
        private static readonly JsonWebKey JsonWebKey = new JsonWebKey
        {
            Kid = "2019-07-30",
            N = "0wr-EnoaC8b6Se-NMMIr7WA_JI0iroD3EcePLkBsljOBrSkSIA6VH0NjAuFhUYYsqAGzbHIeJ8wtOXQhdWfjwHrgzyLk94avZMxEyFI3TpbgC6trQfsUNnDLPl12wzb1JyQ4jQxBn8LekVOMjTuKeQhcv3Fhy-8PJ5IZ2IHy6Rfs5YbdwhQyiD0SOBuumcyY18otvEP7AA2uBufNapCS9buq1bBwqheKQ1snMt7fL7Q7l7ZTpsOVHpLqdLmIX7_-YUaW70rcYKehtBEXVVDKjM75PBIjEkR5Ru3AvA5Abkjmy5WuNYOYMaZlo02izZ7VOfYoU1rNudklPbHKiVgS1w",
            Alg = SecurityAlgorithms.RsaSha256,
            E = "AQAB",
            Kty = "RSA",
            Use = "sig"
        };

        /// <summary>
        /// Only the signature and the lifetime are enforced; issuer and audience are not checked,
        /// so ValidAudience has no effect while ValidateAudience is false.
        /// </summary>
        private static readonly TokenValidationParameters ValidationParameters = new TokenValidationParameters
        {
            IssuerSigningKey = JsonWebKey,
            ValidateAudience = false,
            ValidateIssuer = false,
            ValidAudience = ConnectionTool.RennetoServerBaseUrl,
            ValidateLifetime = true
        };

        /// <summary>
        /// Subclasses compare the parsed data claim with values of the running system and return
        /// null when they match or a message otherwise; CheckStringDataValue is the helper for a
        /// single string field.
        /// </summary>
        protected abstract String CheckSystemValues(JObject data);
        public abstract string GetActivationKeyUrl(string activationKey, out string url, string lastName = null, string firstName = null, string email = null);
        /// <summary>
        /// Builds the full GET URL that TryExtendAccessValidation sends, from the licence or club
        /// code and the token id.
        /// </summary>
        protected abstract string GetExtensionKeyUrl(string licenseOrClubCode, string jti);

        /// <summary>
        /// Creates a single MacSecurityTool lazily and returns it on each later call.
        /// </summary>
        public static SecurityTool Get()
        {
            if (_securityTool != null)
            {
                return _securityTool;
            }

            _securityTool = new MacSecurityTool();
            return _securityTool;
        }

        protected static string UrlApiDuplitopActivateKey =>
            ConnectionTool.RennetoServerBaseUrl + "api/duplitop/activer.cle.php";
        private static string UrlApiDuplitopDeactivateKey =>
            ConnectionTool.RennetoServerBaseUrl + "api/duplitop/desactiver.cle.php";


        /// <summary>
        /// Stored in PlayerPrefsTool under fixed keys; reads return null when nothing has been
        /// saved.
        /// </summary>
        public static string CurrentPlayerLicenseNumber
        {
            get => PlayerPrefsTool.GetString("player_license_number_key", null);
            set => PlayerPrefsTool.SetString("player_license_number_key", value);
        }

        public static bool IsFreePlayer
        {
            get => PlayerPrefsTool.GetBool("is_unsubscribed_player_key", false);
            set => PlayerPrefsTool.SetBool("is_unsubscribed_player_key", value);
        }

        /// <summary>
        /// Number of the next free game, starting at 1 when unset; the two properties below derive
        /// their limits from it.
        /// </summary>
        public static int FreeGameToPlayNum
        {
            get => PlayerPrefsTool.GetInt("free_game_to_play_num_key", 1);
            set => PlayerPrefsTool.SetInt("free_game_to_play_num_key", value);
        }

        /// <summary>
        /// True for game numbers 1 to 10, so ten free games are allowed; once the value reaches 11
        /// this turns false.
        /// </summary>
        public static bool StillFreeGamesToPlay => FreeGameToPlayNum <= 10;

        /// <summary>
        /// Games left including the current one: with FreeGameToPlayNum at 1 this gives 10, at 10
        /// it gives 1, at 11 it gives 0.
        /// </summary>
        public static int StillFreeGamesToPlayNumber => 11 - FreeGameToPlayNum;

        /// <summary>
        /// Validates the stored token and, on success, fills the ref outputs from it; the outputs
        /// are only written on the paths that reach them, so callers should pre-set them. For a
        /// visitor key (type 6) it returns null early, leaving license, clubCode and jti untouched.
        /// </summary>
        public string CheckProtection(ref string license, ref string clubCode, ref string jti, ref int type)
        {
            var jwt = FileTool.Get().GetStoredJwt();
            Logger.Log("Checking protection...");

            if (string.IsNullOrEmpty(jwt))
            {
                return "Aucune clé n'est activée. Veuillez saisir votre clé d'activation.";
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            SecurityToken validatedToken;
            try
            {
                // Throws on a bad signature, a bad lifetime or a malformed token; each known
                // exception type maps to its own message below.
                tokenHandler.ValidateToken(jwt, ValidationParameters, out validatedToken);
            }
            catch (SecurityTokenNotYetValidException)
            {
                return "La clé spécifiée n'est pas utilisable pour l'instant. Vous pouvez entrer une autre clé d'activation si vous le souhaitez.";
            }
            catch (SecurityTokenExpiredException)
            {
                return "Le jeton a expiré. Saisissez une clé d'activation pour le réinitialiser.";
            }
            catch (SecurityTokenNoExpirationException)
            {
                return "La date d'expiration du jeton est invalide. Veuillez vérifier votre clé d'activation.";
            }
            catch (SecurityTokenInvalidSignatureException)
            {
                return "Le jeton est invalide. Veuillez vérifier votre clé d'activation.";
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                return "Le jeton est invalide : " + e.Message;
            }

            // ValidateToken allows the parameters' clock skew, so these two checks reject, against
            // the exact current UTC time, a token that is only just outside its window.
            if (validatedToken.ValidFrom > DateTime.UtcNow)
            {
                return
                    "La clé spécifiée n'est pas utilisable pour l'instant. Vous pouvez entrer une autre clé d'activation si vous le souhaitez.";
            }

            if (validatedToken.ValidTo < DateTime.UtcNow)
            {
                return "Le jeton a expiré. Saisissez une clé d'activation pour le réinitialiser.";
            }

            // Claims and Id are only available on the concrete JwtSecurityToken.
            if (!(validatedToken is JwtSecurityToken securityToken))
            {
                return "Jeton invalide. Veuillez vérifier votre clé d'activation.";
            }

            var dataValue =
                securityToken.Claims?.SingleOrDefault(p => p.Type.Equals("data"))?.Value;
            if (string.IsNullOrEmpty(dataValue))
            {
                return
                    "La valeur 'data' du jeton n'a pas pu être récupérée. Veuillez vérifier votre clé d'activation.";
            }

            JObject data = JObject.Parse(dataValue);
            if (data == null || data.Count == 0)
            {
                return
                    "La donnée 'data' du jeton n'a pas pu être récupérée. Veuillez vérifier votre clé d'activation.";
            }

            // Runs before the type check, so any key type, visitor included, must match the system
            // values.
            var message = CheckSystemValues(data);
            if (message != null)
            {
                return message;
            }

            if (!data.ContainsKey("type"))
            {
                return "Le jeton ne contient pas les données attendues (donnée TYPE non trouvée). Veuillez vérifier votre clé d'activation.";
            }

            try
            {
                // Licencié (1), Public (2) ou Visiteur (6)
                type = (int) data["type"];
            }
            catch (InvalidCastException e)
            {
                Logger.Log(e.ToString());
                return "La donnée TYPE du jeton ne figure pas sous forme d'entier dans le jeton. Veuillez vérifier votre clé d'activation.";
            }

            if (type == VisitorTypeKeyValue)
            {
                // Clé visiteur (6)
                return null;
            }

            // Example: data {"type":1,"licence":"A-1"} sets license to "A-1";
            // {"type":2,"code":"X"} sets clubCode to "X"; any other type, say 3, returns the "non
            // reconnu" message.
            if (type == LicencieTypeKeyValue)
            {
                // Clé licencié (1)
                if (!data.ContainsKey("licence"))
                {
                    return "Le jeton ne contient pas les données attendues (donnée LICENCE non trouvée). Veuillez vérifier votre clé d'activation.";
                }
                
                try
                {
                    license = (string)data["licence"];
                }
                catch (InvalidCastException e)
                {
                    Logger.Log(e.ToString());
                    return "La donnée LICENCE du jeton ne figure pas sous forme de chaîne dans le jeton. Veuillez vérifier votre clé d'activation.";
                }
            }
            else if (type == ClubTypeKeyValue)
            {
                // Clé club/public (2)
                if (!data.ContainsKey("code"))
                {
                    return "Le jeton ne contient pas les données attendues (donnée CODE non trouvée). Veuillez vérifier votre clé d'activation.";
                }
                
                try
                {
                    clubCode = (string)data["code"];
                }
                catch (InvalidCastException e)
                {
                    Logger.Log(e.ToString());
                    return "La donnée CODE du jeton ne figure pas sous forme de chaîne dans le jeton. Veuillez vérifier votre clé d'activation.";
                }
            }
            else
            {
                return "Le type de clé d'activation (" + type + ") n'est pas reconnu. Veuillez vérifier votre clé d'activation.";
            }

            // The token id is returned so TryExtendAccessValidation and DeactivateKey can name
            // this token to the server.
            jti = securityToken.Id;

            Logger.Log("Protection OK [jti = " + jti + "]");

            return null;
        }
        
        /// <summary>
        /// Returns null only when the key exists and holds a non-empty string equal, with
        /// case-sensitive ordinal comparison, to expectedValue; a missing key, an empty value or a
        /// different value each return its own message.
        /// </summary>
        protected static string CheckStringDataValue(JObject data, string key, string expectedValue)
        {
            if (!data.ContainsKey(key))
            {
                return "Le jeton ne contient pas les données attendues (donnée " + key.ToUpper() + " non trouvée).";
            }
                
            try
            {
                var value = (string) data[key];
                if (string.IsNullOrEmpty(value) || !value.Equals(expectedValue))
                {
                    return "Le jeton ne contient pas les données attendues (donnée " + key.ToUpper() + " différente).";
                }
            }
            catch (InvalidCastException e)
            {
                Logger.Log(e.ToString());
                return "La donnée " + key.ToUpper() + " du jeton ne figure pas sous forme de chaîne dans le jeton";
            }

            return null;
        }

        /// <summary>
        /// Sends a GET to url and expects a JSON object with "ok" and, on success, "jwt". "ok" is
        /// read as a string, so a JSON true (read as "True") and a string "true" are both accepted.
        /// When "ok" is false, the server's "erreur" text is appended to the message.
        /// </summary>
        public string ActivateKey(string activationKey, string url)
        {
            Logger.Log("Activating key...");

            JObject jsonObj = null;
            var message = ConnectionTool.SendGetRequest(url, ref jsonObj);
            if (message != null)
            {
                return message;
            }

            if (jsonObj == null)
            {
                return "Le serveur a retourné une réponse vide.";
            }

            if (!jsonObj.TryGetValue("ok", out var okToken))
            {
                return "Le serveur a retourné une réponse invalide.";
            }

            if (!Boolean.TryParse((string)okToken, out var isValidated))
            {
                return "Le serveur a retourné une réponse invalide.";
            }

            if (!isValidated)
            {
                if (!jsonObj.TryGetValue("erreur", out var errorMessageToken))
                {
                    return "Le serveur a retourné une réponse invalide.";
                }

                var errorMessage = (string)errorMessageToken;
                return "Échec de l'activation de la clé" + (string.IsNullOrEmpty(errorMessage) ? " (aucune erreur indiquée)" : ".\n" + errorMessage);
            }

            if (!jsonObj.ContainsKey("jwt"))
            {
                return "Aucun jeton d'identification n'a été retourné par le serveur.";
            }

            var jwt = (string) jsonObj["jwt"];

            if (string.IsNullOrEmpty(jwt))
            {
                return "Le jeton d'identification retourné par le serveur est invalide.";
            }

            // Waits for the write to run through ThreadTool.RunOnMainThreadSynchronously, so when
            // this returns null, CheckProtection reads the new token.
            ThreadTool.RunOnMainThreadSynchronously(() =>
            {
                FileTool.Get().UpdateJwt(jwt);
            });
            
            Logger.Log("Key activated");

            return null;
        }

        /// <summary>
        /// Asks the server for a replacement token with a later expiry, using the URL from
        /// GetExtensionKeyUrl. The response checks follow the same order as ActivateKey. isTester
        /// is set to null right after the request so every return path assigns it. It becomes true
        /// or false only on success, when the response carries a non-null "testeur" value.
        /// </summary>
        public string TryExtendAccessValidation(string licenseOrClubCode, string jti, out bool? isTester)
        {
            var url = GetExtensionKeyUrl(licenseOrClubCode, jti);
            Logger.Log("Extending access... [url = " + url + "]");

            JObject jsonObj = null;
            var message = ConnectionTool.SendGetRequest(url, ref jsonObj);
            isTester = null;

            if (message != null)
            {
                return message;
            }

            if (jsonObj == null)
            {
                return "La date d'expiration n'a pas pu être repoussée (aucune donnée reçue)";
            }

            if (!jsonObj.TryGetValue("ok", out var okToken))
            {
                return "La date d'expiration n'a pas pu être repoussée (données invalides reçues)";
            }

            if (!Boolean.TryParse((string)okToken, out var isValidated))
            {
                return "La date d'expiration n'a pas pu être repoussée (données invalides reçues)";
            }

            if (!isValidated)
            {
                if (!jsonObj.TryGetValue("erreur", out var errorMessageToken))
                {
                    return "La date d'expiration n'a pas pu être repoussée (aucune erreur indiquée)";
                }

                var errorMessage = (string)errorMessageToken;
                return "La date d'expiration n'a pas pu être repoussée" + (string.IsNullOrEmpty(errorMessage) ? " (aucune erreur indiquée)" : ".\n" + errorMessage);
            }

            if (!jsonObj.TryGetValue("jwt", out var jwtToken))
            {
                return "La date d'expiration n'a pas pu être repoussée (jwt reçu manquant)";
            }

            var jwt = (string)jwtToken;

            if (string.IsNullOrEmpty(jwt))
            {
                return "La date d'expiration n'a pas pu être repoussée (jwt reçu invalide)";
            }

            // The new token is stored before the tester flag is read, so a missing "testeur" field
            // still counts as a successful extension.
            ThreadTool.RunOnMainThreadSynchronously(() =>
            {
                FileTool.Get().UpdateJwt(jwt);
            });
            
            Logger.Log("Extension OK");

            if (jsonObj.TryGetValue("testeur", out var testerToken) && testerToken.Value<bool?>() != null)
            {
                isTester = testerToken.Value<bool>();
            }

            return null;
        }

        /// <summary>
        /// Reads type, code and jti back from the stored token through CheckProtection, then asks
        /// the server to deactivate that key; a successful reply carries a new token that replaces
        /// the stored one.
        /// </summary>
        public string DeactivateKey()
        {
            string license = null;
            string clubCode = null;
            string jti = null;
            var type = -1;
            
            var message = CheckProtection(ref license, ref clubCode, ref jti, ref type);
            if (message != null)
            {
                return message;
            }
            
            // Example: a licence key gives "desactiver.cle.php?type=1&code=<licence>&jti=<id>&"
            // followed by the global API parameters, with each value URL-encoded.
            var url = UrlApiDuplitopDeactivateKey + "?type=" + WebUtility.UrlEncode(type.ToString());
            switch (type)
            {
                case LicencieTypeKeyValue:
                    url += "&code=" + WebUtility.UrlEncode(license);
                    break;
                case ClubTypeKeyValue:
                    url += "&code=" + WebUtility.UrlEncode(clubCode);
                    break;
                // A visitor key passes CheckProtection but has no code to send, so it ends here
                // with the type error.
                default:
                    return "Le type de clé n'est pas valide (type : " + type + ").";
            }
            url += "&jti=" + WebUtility.UrlEncode(jti) + "&" + ConnectionTool.GetGlobalApiParams;
            
            JObject analyzedResult = null;
            message = ConnectionTool.SendGetRequest(url, ref analyzedResult);
            if (message != null)
            {
                return message;
            }

            if (analyzedResult == null)
            {
                return "Le serveur a retourné une réponse vide.";
            }

            // Pour l'instant les données renvoyées par le serveur sont :
            // data = "{"ok":"true"}"
            // ou 
            // data = "{"ok":"false","erreur":"<raison erreur>"}"
            if (!analyzedResult.ContainsKey("ok"))
            {
                return "Le serveur a retourné une réponse invalide.";
            }

            var isSuccess = false;
            if (!Boolean.TryParse((string)analyzedResult["ok"], out isSuccess))
            {
                return "Le serveur a retourné une réponse invalide.";
            }

            if (!isSuccess)
            {
                if (!analyzedResult.ContainsKey("erreur"))
                {
                    return "Le serveur a retourné une réponse invalide.";
                }

                var errorMessage = (string)analyzedResult["erreur"];
                return "Échec de la désactivation de la clé" + (string.IsNullOrEmpty(errorMessage) ? " (aucune erreur indiquée)" : ".\n" + errorMessage);
            }
            
            if (!analyzedResult.ContainsKey("jwt"))
            {
                return "Aucun jeton d'identification n'a été retourné par le serveur.";
            }

            var jwt = (string) analyzedResult["jwt"];

            if (string.IsNullOrEmpty(jwt))
            {
                return "Le jeton d'identification retourné par le serveur est invalide.";
            }
            
            FileTool.Get().UpdateJwt(jwt);

            return null;
        }

        /// <summary>
        /// Compares the part of the licence before its first '-' with the allowed list. For example
        /// "ABC-123" is checked as "ABC"; a licence without '-' is checked whole.
        /// </summary>
        public static bool CanJoinPrivateRoom(string license)
            => ClassicOptions.CanJoinPrivateRoomAllowedLicenses.Contains(license.Split('-')[0]);

        /// <summary>
        /// Checks only the signature and the lifetime of a token and turns the result into a
        /// message and state pair, without reading any claims. When isNotLicencie is true, the
        /// token comes from AccountServerTool for storedIdentifier. Otherwise it is the stored
        /// activation token.
        /// </summary>
        public static Pair<string, SubscriptionState> CheckLicencieOrNotLicencieProtection(string storedIdentifier, bool isNotLicencie)
        {
            var jwt = isNotLicencie ? AccountServerTool.GetNotLicencieJwt(storedIdentifier) : FileTool.Get().GetStoredJwt();
            Logger.Log("Checking licencie/not licencie protection...");

            if (string.IsNullOrEmpty(jwt))
            {
                // No token at all is not an error: the state is NONE and there is no message.
                return new Pair<string, SubscriptionState>(null, SubscriptionState.NONE);
            }

            var tokenHandler = new JwtSecurityTokenHandler();
            SecurityToken validatedToken;
            try
            {
                tokenHandler.ValidateToken(jwt, ValidationParameters, out validatedToken);
            }
            catch (SecurityTokenNotYetValidException)
            {
                // An early or expired subscription token gives no message and the state INACTIVE
                // or ENDED; the same cases for an activation token give a message and EXPIRED.
                // Signature, expiry-date or format problems give ERROR in both modes.
                var message = isNotLicencie ? null : "Le jeton n'est pas utilisable pour l'instant. Veuillez vous identifier à nouveau.";
                var state = isNotLicencie ? SubscriptionState.INACTIVE : SubscriptionState.EXPIRED;
                return new Pair<string, SubscriptionState>(message, state);
            }
            catch (SecurityTokenExpiredException)
            {
                var message = isNotLicencie ? null : "Le jeton a expiré. Veuillez vous identifier à nouveau.";
                var state = isNotLicencie ? SubscriptionState.ENDED : SubscriptionState.EXPIRED;
                return new Pair<string, SubscriptionState>(message, state);
            }
            catch (SecurityTokenNoExpirationException)
            {
                return new Pair<string, SubscriptionState>((isNotLicencie ? "La date d'expiration de votre abonnement est invalide." : "La date d'expiration du jeton est invalide.") + " Veuillez vous identifier à nouveau.", SubscriptionState.ERROR);
            }
            catch (SecurityTokenInvalidSignatureException)
            {
                return new Pair<string, SubscriptionState>((isNotLicencie ? "Votre abonnement est invalide." : "Le jeton est invalide.") + " Veuillez vous identifier à nouveau.", SubscriptionState.ERROR);
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString());
                return new Pair<string, SubscriptionState>((isNotLicencie ? "Votre abonnement est invalide : " : "Le jeton est invalide : ") + e.Message + "\n\nVeuillez vous identifier à nouveau.", SubscriptionState.ERROR);
            }
            
            // Same exact-time recheck as in CheckProtection, with the same state mapping as the
            // catch blocks above.
            if (validatedToken.ValidFrom > DateTime.UtcNow)
            {
                var message = isNotLicencie ? null : "Le jeton n'est pas utilisable pour l'instant. Veuillez vous identifier à nouveau.";
                var state = isNotLicencie ? SubscriptionState.INACTIVE : SubscriptionState.EXPIRED;
                return new Pair<string, SubscriptionState>(message, state);
            }

            if (validatedToken.ValidTo < DateTime.UtcNow)
            {
                var message = isNotLicencie ? null : "Le jeton a expiré. Veuillez vous identifier à nouveau.";
                var state = isNotLicencie ? SubscriptionState.ENDED : SubscriptionState.EXPIRED;
                return new Pair<string, SubscriptionState>(message, state);
            }

            if (!(validatedToken is JwtSecurityToken securityToken))
            {
                return new Pair<string, SubscriptionState>((isNotLicencie ? "Votre abonnement est invalide." : "Le jeton est invalide.") + " Veuillez vous identifier à nouveau.", SubscriptionState.ERROR);
            }

            // The token id is only logged here; success is reported as (null, ACTIVE).
            var jti = securityToken.Id;

            Logger.Log("Protection " + (isNotLicencie ? "non " : "") + "licencie OK [jti = " + jti + "]");

            return new Pair<string, SubscriptionState>(null, SubscriptionState.ACTIVE);
        }
    }
}
