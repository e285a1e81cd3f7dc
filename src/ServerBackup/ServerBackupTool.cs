/*
 * Sends match-management requests to one server endpoint as POSTs and turns the JSON replies into
 * typed results or error strings. The requests cover creating, accepting, playing and ending
 * matches, contests, adjournments and forfeits, plus listing, fetching, matchmaking, ratings and
 * cleanup. Each method builds a parameter dictionary, merges in ConnectionTool's global API
 * parameters, and sends it, most of them only when their enableBackup flag is true. Replies are
 * checked the same way each time: an "ok" flag, an "erreur" text when it is false, and
 * method-specific fields otherwise. The simple calls share HandleBackupRequest for these checks
 * and return null on success or an error message; the others repeat the checks inline so they can
 * read extra fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game;
using Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using ClientServer;
using Board;

namespace ServerBackup
{
    /// <summary>
    /// C'est cette classe qui sert le plus. Elle gère la plupart des appels à l'API du serveur qui
    /// concernent la gestion de match (commencer, jouer un coup, finir, abandonner...).
    /// </summary>
    public static class ServerBackupTool
    {
        /// <summary>
        /// Relative endpoint passed to SendPostRequest by every request in this class. The "action"
        /// parameter, not the URL, selects which server operation runs.
        /// </summary>
        public const string SUB_URL_API_CLASSIC_BACKUP = "api/classique/classijeu.serveur.php";

        /// <summary>
        /// Outcome of HandleBackupRequest: either an error message or the parsed reply object. When
        /// backup is disabled both properties are null, and callers that return ErrorMessage then
        /// report success.
        /// </summary>
        private class PostRequestResult
        {
            public PostRequestResult(string errorMessage)
            {
                this.ErrorMessage = errorMessage;
            }
            public PostRequestResult(JObject htmlData)
            {
                this.HtmlData = htmlData;
            }
            /// <summary>
            /// Set only on success. It holds the whole reply, including "ok", so callers can read
            /// their own extra keys from it.
            /// </summary>
            public JObject HtmlData { get; }
            public string ErrorMessage { get; }
        }

        /// <summary>
        /// Crée un match validé sur le serveur et retourne le match.
        /// </summary>
        public static async Task<CreateMatchResponse> CreateGame(string action, string matchSettingsBackupJson, string gameSettingsBackupJson,
        string playerInfoBackupJson, bool isRanked, string playerId1, string playerId2, bool enableBackup)
        {
            // Filled only by a request that completes. An exception leaves it null and sets
            // errorMessage instead, which is why errorMessage is tested first below.
            JObject htmlData = null;
            string errorMessage = null;

            try
            {
                // The raw JSON is logged before encoding, so the log shows readable text while the
                // request carries Base64.
                Logger.Log($"BACKUP: CreateGame => playerInfoBackupJson: {playerInfoBackupJson}");
                Logger.Log($"BACKUP: CreateGame => matchSettingsBackupJson: {matchSettingsBackupJson}");
                Logger.Log($"BACKUP: CreateGame => gameSettingsBackupJson: {gameSettingsBackupJson}");
                // Each JSON blob is sent as Base64 of its UTF-8 bytes. For example "{}" (bytes
                // 0x7B 0x7D) becomes "e30=".
                string playersParameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(playerInfoBackupJson));
                string parametersParameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(matchSettingsBackupJson));
                string gameParameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(gameSettingsBackupJson));
                var urlParams = new Dictionary<string, string>()
                {
                    { "action", action },
                    { "joueurs", playersParameter },
                    { "parametres", parametersParameter },
                    { "partie", gameParameter },
                };
                // Merges in the global API parameters. ToDictionary throws on a duplicate key, so
                // a global key equal to one of these four would land in the catch below and come
                // back as an error message.
                urlParams = urlParams.Concat(Tools.ConnectionTool.GetGlobalApiParamsDict)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                if (enableBackup)
                {
                    htmlData = await Tools.ConnectionTool.SendPostRequest(SUB_URL_API_CLASSIC_BACKUP, urlParams);
                }
                else
                {
                    // With backup disabled nothing is sent and the response gets match id 0 and no
                    // ratings. Callers therefore receive a usable response without contacting the
                    // server.
                    return new CreateMatchResponse(matchId: 0, playerId1, playerId2, null, null);
                }
            }
            catch (Exception ex)
            {
                // The exception text is reported only when the device is online; otherwise the
                // generic not-connected message replaces it.
                errorMessage = Tools.ConnectionTool.IsConnectedToTheInternet() ? ex.Message : Tools.ConnectionTool.NotConnectedMessage;
            }

            if (errorMessage != null)
            {
                return new CreateMatchResponse(errorMessage);
            }
            // A request that returned null without throwing is reported as an empty server
            // response.
            if (htmlData == null)
            {
                return new CreateMatchResponse("Le serveur a retourné une réponse vide.");
            }

            // Le match a été accepté
            if (!htmlData.ContainsKey("ok"))
            {
                return new CreateMatchResponse("Le serveur a retourné une réponse invalide.");
            }
            bool isOk;
            // Boolean.TryParse ignores case, so "true" and "True" both parse. Any other text, such
            // as "1", is treated as an invalid reply.
            if (!Boolean.TryParse((string)htmlData["ok"], out isOk))
            {
                return new CreateMatchResponse("Le serveur a retourné une réponse invalide.");
            }

            // Le match n'a pas été accepté
            if (!isOk)
            {
                // A refusal must carry an "erreur" text. A missing or empty one falls back to the
                // generic invalid-reply message.
                if (!htmlData.ContainsKey("erreur"))
                {
                    return new CreateMatchResponse("Le serveur a retourné une réponse invalide.");
                }
                string errorStr = (string)htmlData["erreur"];
                return new CreateMatchResponse(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr);
            }

            // Le match a bien été enregistré
            if (!htmlData.ContainsKey("id_match"))
            {
                return new CreateMatchResponse("Le serveur n'a pas retourné l'identifiant de match.");
            }
            int matchId;
            // Parsing the string form accepts both a JSON number and a numeric string, e.g. 42 or
            // "42". A value like "abc" ends in the invalid-id message.
            if (!Int32.TryParse((string)htmlData["id_match"], out matchId))
            {
                return new CreateMatchResponse("L'identifiant de match est invalide.");
            }

            int? ratingNum1 = null;
            int? ratingNum2 = null;
            // Ratings are required only for ranked games. For unranked ones both stay null even if
            // the server sends them.
            if (isRanked)
            {
                // Si c'est une partie classée, on récupère les cotes des joueur(se)s
                if (!htmlData.ContainsKey("cote1") || !htmlData.ContainsKey("cote2"))
                {
                    return new CreateMatchResponse("Le serveur n'a pas retourné la cote ELO des joueur(se)s.");
                }
                // Both ratings must parse. If either fails, neither is kept and an error is
                // returned.
                if (!Int32.TryParse((string)htmlData["cote1"], out int ratingNum1Int) || !Int32.TryParse((string)htmlData["cote2"], out int ratingNum2Int))
                {
                    return new CreateMatchResponse("La cote des joueur(se)s est invalide.");
                }
                ratingNum1 = ratingNum1Int;
                ratingNum2 = ratingNum2Int;
            }

            // Success carries the server's match id, the two player ids as passed in, and the
            // ratings (null when unranked).
            return new CreateMatchResponse(matchId, playerId1, playerId2, ratingNum1, ratingNum2);
        }

        /// <summary>
        /// Accepter un match en différé.
        /// </summary>
        public static async Task<BaseMatchResponse> AcceptDgGame(int matchId, string playerId1, string playerId2, bool enableBackup)
        {
            JObject htmlData = null;
            string errorMessage = null;

            try
            {
                // Accepting needs only the action and the match id. The player ids are not sent;
                // they are only copied into the response.
                var urlParams = new Dictionary<string, string>()
                {
                    { "action", "accepter_match" },
                    { "id_match", matchId.ToString() }
                };
                // Same merge as in the other requests. A duplicate key throws inside the try and
                // becomes an error message.
                urlParams = urlParams.Concat(Tools.ConnectionTool.GetGlobalApiParamsDict)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                if (enableBackup)
                {
                    htmlData = await Tools.ConnectionTool.SendPostRequest(SUB_URL_API_CLASSIC_BACKUP, urlParams);
                }
            }
            catch (Exception ex)
            {
                // Same rule as in CreateGame: the exception text is shown only when online,
                // otherwise the not-connected message.
                errorMessage = Tools.ConnectionTool.IsConnectedToTheInternet() ? ex.Message : Tools.ConnectionTool.NotConnectedMessage;
            }

            if (errorMessage != null)
            {
                return new BaseMatchResponse(errorMessage);
            }
            if (htmlData == null)
            {
                return new BaseMatchResponse("Le serveur a retourné une réponse vide.");
            }

            // Le match a été accepté
            if (!htmlData.ContainsKey("ok"))
            {
                return new BaseMatchResponse("Le serveur a retourné une réponse invalide.");
            }
            // The "ok" flag is checked as in CreateGame: case-insensitive "true" or "false",
            // anything else is invalid.
            if (!Boolean.TryParse((string)htmlData["ok"], out bool isOk))
            {
                return new BaseMatchResponse("Le serveur a retourné une réponse invalide.");
            }

            // Le match n'a pas été accepté
            if (!isOk)
            {
                if (!htmlData.ContainsKey("erreur"))
                {
                    return new BaseMatchResponse("Le serveur a retourné une réponse invalide.");
                }
                string errorStr = (string)htmlData["erreur"];
                return new BaseMatchResponse(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr);
            }

            int? ratingNum1 = null;
            int? ratingNum2 = null;
            // There is no isRanked argument here: the presence of either rating key decides. Both
            // keys must then be present and numeric, so a reply with only "cote1" is rejected; a
            // reply with neither gives null ratings.
            if (htmlData.ContainsKey("cote1") || htmlData.ContainsKey("cote2"))
            {
                // Si c'est une partie classée, on récupère les cotes des joueur(se)s
                if (!htmlData.ContainsKey("cote1") || !htmlData.ContainsKey("cote2"))
                {
                    return new BaseMatchResponse("La cote des joueur(se)s est invalide.");
                }
                if (!Int32.TryParse((string)htmlData["cote1"], out int ratingNum1Int) || !Int32.TryParse((string)htmlData["cote2"], out int ratingNum2Int))
                {
                    return new BaseMatchResponse("La cote des joueur(se)s est invalide.");
                }
                ratingNum1 = ratingNum1Int;
                ratingNum2 = ratingNum2Int;
            }

            // Le match a bien été accepté
            return new BaseMatchResponse(playerId1, playerId2, ratingNum1, ratingNum2);
        }

        /// <summary>
        /// Décliner un match en différé.
        /// </summary>
        public static async Task<string> DeclineDgGame(int matchId, bool enableBackup)
        {
            // Goes through HandleBackupRequest, which merges the global parameters, sends the
            // request, logs it and checks the "ok"/"erreur" fields.
            var urlParams = new Dictionary<string, string>()
            {
                { "action", "decliner_match" },
                { "id_match", matchId.ToString() }
            };
            PostRequestResult postRequestResult = await HandleBackupRequest(urlParams, nameof(DeclineDgGame), enableBackup);
            // Null means the server accepted the decline or backup is disabled. Otherwise the
            // value is the message to show.
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Enregistre un tour de jeu sur le serveur.
        /// </summary>
        public static async Task<string> RecordRound(string action, int matchId, string startDateStr, int playerIndex, int roundNum, OnlineWord word, string invalidWordsListStr,
        string lettersIndicesOnBoardYetStr, string switchedLettersStr, int timeMs, string reliquateHandLettersStr, bool hasTimeExpired, bool enableBackup)
        {
            // One round is sent as flat text fields. When word is null, "mot", "ref" and "score"
            // are empty strings and "scrabble" is "false". Booleans are lowercased, so true goes
            // out as "true" rather than .NET's "True".
            var urlParams = new Dictionary<string, string>()
            {
                { "action", action },
                { "id_match", matchId.ToString() },
                { "echange", switchedLettersStr },
                { "index_joueur", playerIndex.ToString() },
                { "mot", word == null ? "" : NewWord.GetWordWithLowerCaseJoker(word) },
                { "invalide", invalidWordsListStr },
                { "reliquat_chevalet", reliquateHandLettersStr },
                { "numero", roundNum.ToString() },
                { "ref", word == null ? "" : word.StartingSquare.ToString() },
                { "score", word == null ? "" : word.Points.ToString() },
                { "scrabble", (word?.IsScrabble ?? false).ToString().ToLower() },
                { "appuis", lettersIndicesOnBoardYetStr },
                { "temps", timeMs.ToString() },
                { "temps_expire", hasTimeExpired.ToString().ToLower() }
            };
            // The start date is optional. When it is null the key is left out entirely rather than
            // sent empty.
            if (startDateStr != null) urlParams.Add("debut", startDateStr);
            // The method name only labels the log line written by HandleBackupRequest.
            PostRequestResult postRequestResult = await HandleBackupRequest(urlParams, nameof(RecordRound), enableBackup);
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Fini un tour de jeu en validant sur le serveur la pioche de lettres et la mise à jour de la pioche.
        /// </summary>
        public static async Task<string> NextRound(string action, int matchId, int nextPlayerIndex, int playerIndex, string pickedLettersStr, string lettersPullStr, bool enableBackup)
        {
            // Closes the turn by sending who played, who plays next, the drawn letters and the
            // resulting bag text. Both strings are passed through unchanged.
            var urlParams = new Dictionary<string, string>()
            {
                { "action", action },
                { "id_match", matchId.ToString() },
                { "index_joueur", playerIndex.ToString() },
                { "index_joueur_suivant", nextPlayerIndex.ToString() },
                { "pioche", pickedLettersStr },
                { "sac", lettersPullStr }
            };
            var postRequestResult = await HandleBackupRequest(urlParams, nameof(NextRound), enableBackup);
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Annule sur le serveur le dernier coup.
        /// </summary>
        public static async Task<string> CancelPreviousRound(string action, int matchId, int roundNum, string playerHandLettersJson,
        string lettersPullStr, bool enableBackup)
        {
            // The hands travel as Base64 of UTF-8 JSON, like the blobs in CreateGame, while the
            // bag text is sent as is.
            string handLettersParameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(playerHandLettersJson));
            var urlParams = new Dictionary<string, string>()
            {
                { "action", action },
                { "id_match", matchId.ToString() },
                { "numero", roundNum.ToString() },
                { "chevalets", handLettersParameter },
                { "sac", lettersPullStr }
            };
            var postRequestResult = await HandleBackupRequest(urlParams, nameof(CancelPreviousRound), enableBackup);
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Termine la partie.
        /// </summary>
        public static async Task<EndMatchResponse> EndGame(int matchId, bool canceled, bool isRanked, string playerId1, string playerId2, bool enableBackup)
        {
            // Built outside the try. Only the merge and the send below are guarded.
            Dictionary<string, string> urlParams = new Dictionary<string, string>()
            {
                { "action", "finir_match" },
                { "id_match", matchId.ToString() },
            };
            // "annule" is added only for a canceled match, so its value is always "true". A normal
            // end sends no such key.
            if (canceled) urlParams.Add("annule", canceled.ToString().ToLower());

            JObject htmlData = null;
            string errorMessage = null;
            try
            {
                urlParams = urlParams.Concat(Tools.ConnectionTool.GetGlobalApiParamsDict)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                if (enableBackup)
                {
                    htmlData = await Tools.ConnectionTool.SendPostRequest(SUB_URL_API_CLASSIC_BACKUP, urlParams);
                }
                else
                {
                    // With backup disabled, the response carries the two player ids and null for
                    // all four rating values.
                    return new EndMatchResponse(playerId1, playerId2, null, null, null, null);
                }

                // Logs every merged parameter as "key : value" lines. This runs only after the
                // request returned without throwing.
                string urlParamsStr = urlParams.Aggregate("", (current, keyValuePair) => current + keyValuePair.Key + " : " + keyValuePair.Value + "\n");
                Logger.Log($"BACKUP: EndGame => urlParams: {urlParamsStr}");
            }
            catch (Exception ex)
            {
                // Same error mapping as the other requests: exception text when online, the
                // not-connected message otherwise.
                errorMessage = Tools.ConnectionTool.IsConnectedToTheInternet() ? ex.Message : Tools.ConnectionTool.NotConnectedMessage;
            }

            if (errorMessage != null)
            {
                return new EndMatchResponse(errorMessage);
            }
            if (htmlData == null)
            {
                return new EndMatchResponse("Le serveur a retourné une réponse vide.");
            }

            // Le match a été accepté
            if (!htmlData.ContainsKey("ok"))
            {
                return new EndMatchResponse("Le serveur a retourné une réponse invalide.");
            }
            if (!Boolean.TryParse((string)htmlData["ok"], out bool isOk))
            {
                return new EndMatchResponse("Le serveur a retourné une réponse invalide.");
            }

            // Le match n'a pas été accepté
            if (!isOk)
            {
                if (!htmlData.ContainsKey("erreur"))
                {
                    return new EndMatchResponse("Le serveur a retourné une réponse invalide.");
                }
                string errorStr = (string)htmlData["erreur"];
                return new EndMatchResponse(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr);
            }

            int? ratingNum1 = null;
            int? ratingNum2 = null;
            int? ratingDiff1 = null;
            int? ratingDiff2 = null;
            // Ratings and their changes are read only for a ranked game that was not canceled. A
            // canceled ranked game returns null for all four.
            if (!canceled && isRanked)
            {
                // Si ce n'est pas une partie annulée et que c'est une classée:
                // on récupère les cotes des joueur(se)s et leur évolution

                // COTE
                if (!htmlData.ContainsKey("cote1") || !htmlData.ContainsKey("cote2"))
                {
                    return new EndMatchResponse("Le serveur n'a pas retourné la cote ELO des joueur(se)s.");
                }
                // Both current ratings must be present and numeric before the changes are looked
                // at.
                if (!Int32.TryParse((string)htmlData["cote1"], out int ratingNum1Int) || !Int32.TryParse((string)htmlData["cote2"], out int ratingNum2Int))
                {
                    return new EndMatchResponse("La cote ELO des joueur(se)s est invalide.");
                }
                ratingNum1 = ratingNum1Int;
                ratingNum2 = ratingNum2Int;

                // EVOLUTION
                if (!htmlData.ContainsKey("evol1") || !htmlData.ContainsKey("evol2"))
                {
                    return new EndMatchResponse("Le serveur n'a pas retourné l'évolution des cotes ELO des joueur(se)s.");
                }
                // Changes are parsed like ratings, so a negative change such as "-12" parses
                // through Int32.TryParse. A failure here discards the ratings already read and
                // returns only the error.
                if (!Int32.TryParse((string)htmlData["evol1"], out int ratingDiff1Int) || !Int32.TryParse((string)htmlData["evol2"], out int ratingDiff2Int))
                {
                    return new EndMatchResponse("L'évolution de la cote ELO des joueur(se)s est invalide.");
                }
                ratingDiff1 = ratingDiff1Int;
                ratingDiff2 = ratingDiff2Int;
            }

            return new EndMatchResponse(playerId1, playerId2, ratingNum1, ratingNum2, ratingDiff1, ratingDiff2);
        }

        /// <summary>
        /// Appelée quand un joueur a quitté le match, avant de se reconnecter.
        /// </summary>
        public static async Task<string> PlayerDisconnected(int matchId, int playerIndex, int? roundSpentTimeMs, bool enableBackup)
        {
            var urlParams = new Dictionary<string, string>()
            {
                { "action", "deconnexion" },
                { "id_match", matchId.ToString() },
                { "index_joueur", playerIndex.ToString() }
            };
            // The time spent in the round is optional, and the "temps" key is left out when it is
            // null. With a value, ToString gives plain digits, e.g. 1500 becomes "1500".
            if (roundSpentTimeMs != null)
            {
                urlParams.Add("temps", roundSpentTimeMs.ToString());
            }
            PostRequestResult postRequestResult = await HandleBackupRequest(urlParams, nameof(PlayerDisconnected), enableBackup);
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Appelée quand un joueur s'est reconnecté après avoir quitté le match.
        /// </summary>
        public static async Task<string> PlayerReconnected(int matchId, int playerIndex, bool enableBackup)
        {
            // Carries the same match id and player index as PlayerDisconnected, but no time.
            var urlParams = new Dictionary<string, string>()
            {
                { "action", "reconnexion" },
                { "id_match", matchId.ToString() },
                { "index_joueur", playerIndex.ToString() }
            };
            var postRequestResult = await HandleBackupRequest(urlParams, nameof(PlayerReconnected), enableBackup);
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Appelée pour déclencher une contestation.
        /// </summary>
        public static async Task<string> Contest(int matchId, int contestingPlayerIndex, string handLettersStr,
        string lettersPullStr, bool enableBackup)
        {
            // Sends the contesting player's index together with the current hand and bag texts,
            // both unchanged.
            var urlParams = new Dictionary<string, string>()
            {
                { "action", "conteste" },
                { "id_match", matchId.ToString() },
                { "index_joueur_contestant", contestingPlayerIndex.ToString() },
                { "chevalet", handLettersStr },
                { "sac", lettersPullStr }
            };
            // The log label is "ContestResult", shared with ContestTimeout, so both calls appear
            // under the same name in the log.
            PostRequestResult postRequestResult = await HandleBackupRequest(urlParams, "ContestResult", enableBackup);
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Appelée quand une contestation du dernier coup joué est faite alors que c'est au tour du joueur dont le dernier coup
        /// est contesté.
        /// </summary>
        public static async Task<string> ContestTimeout(int matchId, bool enableBackup)
        {
            // Only the action and the match id are sent; with no optional keys, the dictionary is
            // built inline.
            PostRequestResult postRequestResult = await HandleBackupRequest(
                new Dictionary<string, string>()
                {
                    { "action", "conteste_timeout" },
                    { "id_match", matchId.ToString() }
                },
                "ContestResult",
                enableBackup
            );
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Appelée lorsque le timer du tour du joueur est relancé via une minute additionnelle.
        /// </summary>
        public static async Task<string> AdditionalMinuteTriggered(int matchId, bool enableBackup)
        {
            // Only the match id is sent; no player index is part of this request.
            PostRequestResult postRequestResult = await HandleBackupRequest(
                new Dictionary<string, string>()
                {
                    { "action", "minute_additionnelle" },
                    { "id_match", matchId.ToString() }
                },
                nameof(AdditionalMinuteTriggered),
                enableBackup
            );
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Appelée lorsqu'un joueur demande l'ajournement de la partie.
        /// </summary>
        public static async Task<string> MatchAdjourned(int matchId, bool enableBackup)
        {
            // Sends the action and the match id only; the return value is null on success or when
            // backup is disabled.
            PostRequestResult postRequestResult = await HandleBackupRequest(
                new Dictionary<string, string>()
                {
                    { "action", "ajournement" },
                    { "id_match", matchId.ToString() }
                },
                nameof(MatchAdjourned),
                enableBackup
            );
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Appelée lorsqu'un joueur reprend après l'ajournement de la partie.
        /// </summary>
        public static async Task<string> MatchContinued(int matchId, bool enableBackup)
        {
            // Mirrors MatchAdjourned with the "reprise" action and the same two fields.
            PostRequestResult postRequestResult = await HandleBackupRequest(
                new Dictionary<string, string>()
                {
                    { "action", "reprise" },
                    { "id_match", matchId.ToString() }
                },
                nameof(MatchContinued),
                enableBackup
            );
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Forfait de la partie.
        /// </summary>
        public static async Task<string> Forfeit(int matchId, int playerIndex, string lettersPullStr, bool enableBackup)
        {
            // Sends the forfeiting player's index together with the current bag text.
            PostRequestResult postRequestResult = await HandleBackupRequest(
                new Dictionary<string, string>()
                {
                    { "action", "abandon" },
                    { "id_match", matchId.ToString() },
                    { "index_joueur", playerIndex.ToString() },
                    { "sac", lettersPullStr }
                },
                nameof(Forfeit),
                enableBackup
            );
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Lance une demande d'annulation du match en différé, en cours.
        /// </summary>
        public static async Task<string> AskCancelDg(int matchId, int playerIndex, bool enableBackup)
        {
            // Records a cancellation request by one player. DeclineCancelDg sends the same two
            // fields under a different action.
            var postRequestResult = await HandleBackupRequest(
                new Dictionary<string, string>()
                {
                    { "action", "annulation" },
                    { "id_match", matchId.ToString() },
                    { "index_joueur", playerIndex.ToString() }
                },
                nameof(AskCancelDg),
                enableBackup
            );
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Décline la demande d'annulation du match en différé, en cours.
        /// </summary>
        public static async Task<string> DeclineCancelDg(int matchId, int playerIndex, bool enableBackup)
        {
            // Same fields as AskCancelDg. The player index identifies who refuses the
            // cancellation.
            var postRequestResult = await HandleBackupRequest(
                new Dictionary<string, string>()
                {
                    { "action", "refuser_annulation" },
                    { "id_match", matchId.ToString() },
                    { "index_joueur", playerIndex.ToString() }
                },
                nameof(DeclineCancelDg),
                enableBackup
            );
            return postRequestResult.ErrorMessage;
        }

        /// <summary>
        /// Shared request path: merges the global parameters, sends when enabled, logs, and checks
        /// the reply fields. It returns an error message or the reply object, never both.
        /// stackTrace is used only as a label in the log line.
        /// </summary>
        private static async Task<PostRequestResult> HandleBackupRequest(Dictionary<string, string> urlParams, string stackTrace, bool enableBackup)
        {
            JObject htmlData = null;
            string errorMessage = null;

            try
            {
                // ToDictionary builds a new dictionary, so only the local reference changes and
                // the caller's dictionary is left as it was. Keys that clash with global ones
                // throw and are turned into an error below.
                urlParams = urlParams.Concat(Tools.ConnectionTool.GetGlobalApiParamsDict)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                if (enableBackup)
                {
                    htmlData = await Tools.ConnectionTool.SendPostRequest(SUB_URL_API_CLASSIC_BACKUP, urlParams);
                }
                else
                {
                    // The (string) cast selects the error-message constructor, since a bare null
                    // would match both constructors. With a null message and null data, the caller
                    // sees success.
                    return new PostRequestResult((string)null);
                }

                // Logging happens only after the request returned without throwing, and it
                // includes the merged global parameters.
                string urlParamsStr = urlParams.Aggregate("", (current, keyValuePair) => current + keyValuePair.Key + " : " + keyValuePair.Value + "\n");
                Logger.Log($"BACKUP: {stackTrace} => urlParams: {urlParamsStr}");
            }
            catch (Exception ex)
            {
                // Exception text is used only when online; offline failures get the generic
                // not-connected message.
                errorMessage = Tools.ConnectionTool.IsConnectedToTheInternet() ? ex.Message : Tools.ConnectionTool.NotConnectedMessage;
            }

            if (errorMessage != null)
            {
                return new PostRequestResult(errorMessage);
            }
            // A null reply without an exception is reported as an empty response.
            if (htmlData == null)
            {
                return new PostRequestResult("Le serveur a retourné une réponse vide.");
            }

            // Le coup a été accepté
            if (!htmlData.TryGetValue("ok", out var okValue))
            {
                return new PostRequestResult("Le serveur a retourné une réponse invalide.");
            }
            // Case-insensitive parse: "true"/"True" continue, "false" leads to the refusal branch,
            // anything else is an invalid reply.
            if (!Boolean.TryParse((string)okValue, out bool isOk))
            {
                return new PostRequestResult("Le serveur a retourné une réponse invalide.");
            }

            // Le coup n'a pas été accepté
            if (!isOk)
            {
                // A refusal must carry a non-empty "erreur"; otherwise the generic invalid-reply
                // text is returned.
                if (!htmlData.TryGetValue("erreur", out var errorValue))
                {
                    return new PostRequestResult("Le serveur a retourné une réponse invalide.");
                }
                string errorStr = (string)errorValue;
                return new PostRequestResult(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr);
            }

            // On success the whole reply is returned, so callers can read their own fields such as
            // "liste_matchs" or "match".
            return new PostRequestResult(htmlData);
        }

        /// <summary>
        /// Fetches the player's matches, filtered by state and optionally by tournament, and parses
        /// each entry into a retrieved match info. It returns (error, null) on failure or (null,
        /// list) otherwise. Msb is the type each match's "parametres" object is read into.
        /// </summary>
        public static async Task<Pair<string, List<IRetrievedBaseClassicMatchInfo>>> GetMatchsList<Msb, Cs>
        (
            string playerId, int[] states, int tournamentId, bool isDelayedGame, bool enableBackup = true
        )
        where Msb : MatchBaseSettingsBackupJson<Cs>
        where Cs : ClassicBaseSettings
        {
            List<IRetrievedBaseClassicMatchInfo> matchesList = new List<IRetrievedBaseClassicMatchInfo>();
            // The player key depends on the id: licensed players go under "licence_joueur", others
            // under "login_joueur". "differe" is the lowercased flag for delayed games.
            var urlParams = new Dictionary<string, string>()
            {
                { "action", "liste_matchs" },
                { "differe", isDelayedGame.ToString().ToLower() },
                { (OnlinePlayer.IsPlayerLicencie(playerId) ? "licence_joueur" : "login_joueur"), playerId }
            };
            // On récupère la liste des états valides sous forme de List<int>
            List<int> statesList = new List<int>();
            // With states null, every MatchState value except WAITING is requested. Cast<int>
            // relies on the enum's values being ints.
            statesList.AddRange(states ?? Enum.GetValues(typeof(MatchState))
                .Cast<int>()
                .Where(state => state != (int)MatchState.WAITING)
            );
            // States are sent as a bracketed comma list; for example states {1, 3} gives "[1,3]".
            urlParams.Add(
                "etat_parmi",
                "[" + String.Join(",", statesList) + "]"
            );

            // A tournament id of 0 or less means no tournament filter and leaves the key out.
            if (tournamentId > 0) urlParams.Add("id_tournoi", tournamentId.ToString());
            // With backup disabled no request is made, and an empty list is returned with no
            // error.
            if (enableBackup)
            {
                PostRequestResult postRequestResult = await HandleBackupRequest(urlParams, nameof(GetMatchsList), enableBackup);
                if (postRequestResult.ErrorMessage != null)
                {
                    return new Pair<string, List<IRetrievedBaseClassicMatchInfo>>(postRequestResult.ErrorMessage, null);
                }

                JObject htmlData = postRequestResult.HtmlData;
                // The reply must contain "liste_matchs"; without it an error is returned and no
                // list is built.
                if (!htmlData.ContainsKey("liste_matchs"))
                {
                    return new Pair<string, List<IRetrievedBaseClassicMatchInfo>>("La liste de matchs retournée par le serveur n'est pas valide.", null);
                }

                // An empty array skips parsing and yields an empty list with no error.
                var jsonList = (JArray)htmlData["liste_matchs"];
                if (jsonList != null && jsonList.Count > 0)
                {
                    try
                    {
                        // The outer try covers failures that affect the whole list, such as an
                        // entry that is not an object or an "id" that cannot be read as int. These
                        // return an error instead of a partial list.
                        foreach (JObject jMatch in jsonList.ToObject<List<JObject>>())
                        {
                            // The id is read outside the inner try, so the per-match catch can
                            // name the match in its log line.
                            int id = (int)jMatch["id"];
                            try
                            {
                                // A missing or malformed field in this match throws. The inner
                                // catch logs it and skips only this match, so the list can hold
                                // fewer entries than the server sent.
                                List<int> cumuls = jMatch["cumuls"].ToObject<List<int>>();
                                DateTime start = Tools.DateTools.ConvertToDateTime((string)jMatch["date_debut"]);
                                // An empty or missing "date_fin" leaves end null; any other text
                                // is converted by DateTools.
                                DateTime? end = !string.IsNullOrEmpty((string)jMatch["date_fin"]) ? Tools.DateTools.ConvertToDateTime((string)jMatch["date_fin"]) : null;
                                MatchState state = (MatchState)(int)jMatch["etat"];
                                // An empty or missing tournament id gives null; otherwise the
                                // value must convert to int.
                                int? tournamentIdInner = !string.IsNullOrEmpty((string)jMatch["id_tournoi"]) ? (int)jMatch["id_tournoi"] : null;
                                // The adjournment date is read only when the key exists; without
                                // it the date stays null.
                                DateTime? adjourningDate = jMatch.ContainsKey("date_ajournement") ? Tools.DateTools.ConvertToDateTime((string)jMatch["date_ajournement"]) : null;
                                // The game context is read only for matches that are neither ended
                                // nor canceled; those two states get null.
                                GameContextBackupJson gameContextBackupJson =
                                    state != MatchState.ENDED && state != MatchState.CANCELED ? jMatch["contexte"].ToObject<GameContextBackupJson>() : null;
                                List<PlayerInfoInBackupJson> playersInfos = PlayerInfoInBackupJson.ReadList(jMatch["joueurs"]);
                                // Settings are read into Msb and then cast with "as" below. If Msb
                                // is not the backup type that matches isDelayedGame, the settings
                                // passed on are null, so callers choose Msb to match the flag.
                                Msb matchSettings = jMatch["parametres"].ToObject<Msb>();
                                GameSettingsInBackupJson gameSettings = jMatch["partie"].ToObject<GameSettingsInBackupJson>();

                                IRetrievedBaseClassicMatchInfo matchInfos;
                                // Delayed-game entries take no tournament id; only the classic
                                // info receives tournamentIdInner.
                                if (isDelayedGame)
                                {
                                    matchInfos = new RetrievedDgClassicMatchInfo<GameSettingsInBackupJson>(start, end, state,
                                        id, adjourningDate, gameContextBackupJson, playersInfos, matchSettings as MatchDgSettingsBackupJson, gameSettings, cumuls);
                                }
                                else
                                {
                                    matchInfos = new RetrievedClassicMatchInfo<GameSettingsInBackupJson>(start, end, state, id,
                                        tournamentIdInner, adjourningDate, gameContextBackupJson, playersInfos, matchSettings as MatchSettingsBackupJson, gameSettings, cumuls);
                                }

                                matchesList.Add(matchInfos);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log("Erreur lors du parsing du match " + id + "." + ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        return new Pair<string, List<IRetrievedBaseClassicMatchInfo>>("La liste de matchs retournée par le serveur n'est pas valide.\n\nErreur : " + ex, null);
                    }
                }
            }

            // Reached with the parsed list or, when backup is disabled, an empty one.
            return new Pair<string, List<IRetrievedBaseClassicMatchInfo>>(null, matchesList);
        }

        /// <summary>
        /// Si isDelayedGame vaut true, la méthode retourne un RetrievedDgClassicMatchInfo, sinon un RetrievedClassicMatchInfo.
        /// </summary>
        public static async Task<Pair<string, IRetrievedBaseClassicMatchInfo>> GetMatch<Msb, Cs>(int matchId, bool isDelayedGame, bool enableBackup = true)
        where Msb : MatchBaseSettingsBackupJson<Cs>
        where Cs : ClassicBaseSettings
        {
            // Unlike GetMatchsList, a disabled backup is reported here as an error rather than as
            // an empty result.
            if (enableBackup)
            {
                var urlParams = new Dictionary<string, string>()
                {
                    { "action", "recup_match" },
                    { "id_match", matchId.ToString() }
                };

                PostRequestResult postRequestResult = await HandleBackupRequest(urlParams, nameof(GetMatch), enableBackup);
                if (postRequestResult.ErrorMessage != null)
                {
                    return new Pair<string, IRetrievedBaseClassicMatchInfo>(postRequestResult.ErrorMessage, null);
                }

                // The match sits under "match"; a reply without it is refused before any parsing.
                if (!postRequestResult.HtmlData.ContainsKey("match"))
                {
                    return new Pair<string, IRetrievedBaseClassicMatchInfo>("Le match retourné par le serveur n'est pas valide.", null);
                }
                var match = (JObject)postRequestResult.HtmlData["match"];
                // All field reads share one try, so any bad field turns the whole call into an
                // error whose text includes the exception.
                try
                {
                    List<int> cumuls = match["cumuls"].ToObject<List<int>>();
                    DateTime start = Tools.DateTools.ConvertToDateTime((string)match["date_debut"]);
                    DateTime? end = !string.IsNullOrEmpty((string)match["date_fin"]) ? Tools.DateTools.ConvertToDateTime((string)match["date_fin"]) : null;
                    MatchState state = (MatchState)(int)match["etat"];
                    int? tournamentId = !string.IsNullOrEmpty((string)match["id_tournoi"]) ? (int)match["id_tournoi"] : null;
                    // Same rule as in the list: the adjournment date is parsed only when the key
                    // exists, read here with one lookup.
                    DateTime? adjourningDate = match.TryGetValue("date_ajournement", out var adjourningDateValue) ? Tools.DateTools.ConvertToDateTime((string)adjourningDateValue) : null;
                    // The context is read only for matches still in play; ended or canceled ones
                    // get null.
                    GameContextBackupJson gameContextBackupJson = state != MatchState.ENDED && state != MatchState.CANCELED ? match["contexte"].ToObject<GameContextBackupJson>() : null;
                    List<PlayerInfoInBackupJson> playersInfos = PlayerInfoInBackupJson.ReadList(match["joueurs"]);
                    Msb matchSettings = match["parametres"].ToObject<Msb>();
                    // Game settings are read as GameWithRoundSettingsBackupJson here, whereas
                    // GetMatchsList reads GameSettingsInBackupJson.
                    GameWithRoundSettingsBackupJson gameSettings = match["partie"].ToObject<GameWithRoundSettingsBackupJson>();

                    IRetrievedBaseClassicMatchInfo matchInfos;
                    // The flag picks the info type. As in the list, the "as" cast gives null
                    // settings if Msb does not match it.
                    if (isDelayedGame)
                    {
                        matchInfos = new RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson>(start, end, state, matchId, adjourningDate, gameContextBackupJson,
                            playersInfos, matchSettings as MatchDgSettingsBackupJson, gameSettings, cumuls);
                    }
                    else
                    {
                        matchInfos = new RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson>(start, end, state, matchId,
                            tournamentId, adjourningDate, gameContextBackupJson, playersInfos, matchSettings as MatchSettingsBackupJson, gameSettings, cumuls);
                    }

                    return new Pair<string, IRetrievedBaseClassicMatchInfo>(null, matchInfos);
                }
                catch (Exception ex)
                {
                    return new Pair<string, IRetrievedBaseClassicMatchInfo>("Le match retourné par le serveur n'est pas valide.\n\nErreur : " + ex, null);
                }
            }

            // Returned without any request when backup is disabled.
            return new Pair<string, IRetrievedBaseClassicMatchInfo>("La connexion au serveur RenneTo n'est pas active.", null);
        }

        /// <summary>
        /// Récupération des cotes des joueur(se)s.
        /// </summary>
        public static async Task<RetrieveRankResponse> RetrievePlayersRank()
        {
            JObject htmlData = null;
            string errorMessage = null;

            try
            {
                // There is no enableBackup flag here: this request is always sent.
                var urlParams = new Dictionary<string, string>()
                {
                    { "action", "cotes_ELO" }
                };
                urlParams = urlParams.Concat(Tools.ConnectionTool.GetGlobalApiParamsDict)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                htmlData = await Tools.ConnectionTool.SendPostRequest(SUB_URL_API_CLASSIC_BACKUP, urlParams);
            }
            catch (Exception ex)
            {
                // Same error mapping as elsewhere: exception text when online, the not-connected
                // message otherwise.
                errorMessage = Tools.ConnectionTool.IsConnectedToTheInternet() ? ex.Message : Tools.ConnectionTool.NotConnectedMessage;
            }

            if (errorMessage != null)
            {
                return new RetrieveRankResponse(errorMessage);
            }
            if (htmlData == null)
            {
                return new RetrieveRankResponse("Le serveur a retourné une réponse vide.");
            }

            // La requête a été acceptée
            if (!htmlData.ContainsKey("ok"))
            {
                return new RetrieveRankResponse("Le serveur a retourné une réponse invalide.");
            }
            if (!Boolean.TryParse((string)htmlData["ok"], out bool isOk))
            {
                return new RetrieveRankResponse("Le serveur a retourné une réponse invalide.");
            }

            // La requête n'a pas été acceptée
            if (!isOk)
            {
                if (!htmlData.ContainsKey("erreur"))
                {
                    return new RetrieveRankResponse("Le serveur a retourné une réponse invalide.");
                }
                string errorStr = (string)htmlData["erreur"];
                return new RetrieveRankResponse(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr);
            }

            // The reply must carry "cotes" after a successful "ok".
            if (!htmlData.ContainsKey("cotes"))
            {
                return new RetrieveRankResponse("Le serveur n'a pas retourné les cotes des joueurs.");
            }

            // "cotes" is converted to a map from string key to integer rating; for example {"a":
            // 1500} gives one entry, "a" → 1500.
            return new RetrieveRankResponse(htmlData["cotes"].ToObject<Dictionary<string, int>>());
        }

        /// <summary>
        /// Cherche sur le serveur un match de matchmaking que le client peut rejoindre. Avec le type de match <c>ORIGINAL</c> et sans
        /// paramètres de partie, retourne la liste des types de match disponibles.
        /// </summary>
        /// <param name="gameSettings">Les paramètres de partie souhaités, null pour récupérer la liste des types de match disponibles.</param>
        /// <returns>Le match trouvé, ou une liste de GlobalGameSettings (vide si aucun match n'a été trouvé).</returns>
        public static async Task<FindMatchmakingGameResult> FindMatchmakingGame<Msb, Cs>(string playerId, MatchmakingGameType gameType, GameSettings gameSettings,
        bool isJokerGame, int odsNum, ClassicDgSettings settings, bool enableBackup = true)
        where Msb : MatchBaseSettingsBackupJson<Cs>
        where Cs : ClassicBaseSettings
        {
            // playerId is always sent under "licence", unlike GetMatchsList, which picks the key
            // by player type. "style" is the numeric value of gameType.
            var urlParams = new Dictionary<string, string>()
            {
                { "action", "chercher_match" },
                { "licence", playerId },
                { "style", ((int)gameType).ToString() }
            };
            // The delayed-game settings are always sent, serialized to JSON and Base64 encoded as
            // in CreateGame.
            string parametersJson = JsonConvert.SerializeObject(ServerBackupCreateDgGame.GetDgMatchSettings(settings));
            string parametersParameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(parametersJson));
            urlParams.Add("parametres", parametersParameter);
            // Desired game settings are added only for ORIGINAL with settings present. ORIGINAL
            // without them asks for the list of available match types instead.
            if (gameType == MatchmakingGameType.ORIGINAL && gameSettings != null)
            {
                // The scrabble bonus values are simplified against MaxPlayedLettersNumber before
                // the settings are serialized.
                string gameJson = JsonConvert.SerializeObject(new GameSettingsInBackupJson(isJokerGame, gameSettings.MaxPlayedLettersNumber,
                    gameSettings.PulledLettersNumber, odsNum, gameSettings.ScrabbleBonusValues.GetSimplifiedValues(gameSettings.MaxPlayedLettersNumber)));
                string gameParameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(gameJson));
                urlParams.Add("partie", gameParameter);
            }

            if (enableBackup)
            {
                PostRequestResult postRequestResult = await HandleBackupRequest(urlParams, nameof(FindMatchmakingGame), enableBackup);
                if (postRequestResult.ErrorMessage != null)
                {
                    return new FindMatchmakingGameResult(postRequestResult.ErrorMessage);
                }

                JObject htmlData = postRequestResult.HtmlData;
                // La requête a été acceptée
                if (!htmlData.ContainsKey("ok"))
                {
                    return new FindMatchmakingGameResult("Le serveur a retourné une réponse invalide.");
                }
                if (!Boolean.TryParse((string)htmlData["ok"], out bool isOk))
                {
                    return new FindMatchmakingGameResult("Le serveur a retourné une réponse invalide.");
                }

                // La requête n'a pas été acceptée
                if (!isOk)
                {
                    if (!htmlData.ContainsKey("erreur"))
                    {
                        return new FindMatchmakingGameResult("Le serveur a retourné une réponse invalide.");
                    }
                    string errorStr = (string)htmlData["erreur"];
                    return new FindMatchmakingGameResult(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr);
                }

                // Type-list mode: the reply must have "styles", an object whose values each
                // describe one match type. Its keys are ignored.
                if (gameType == MatchmakingGameType.ORIGINAL && gameSettings == null)
                {
                    if (!htmlData.ContainsKey("styles"))
                    {
                        return new FindMatchmakingGameResult("La liste de types de match disponibles retournée par le serveur n'est pas valide.");
                    }

                    var retrievedMatchTypes = new List<GlobalGameSettings>();
                    Dictionary<string, JObject> matchsTypeJson = null;
                    // A "styles" value that is not an object of objects is swallowed and treated
                    // as no types, so the result is an empty list rather than an error.
                    try
                    {
                        matchsTypeJson = postRequestResult.HtmlData["styles"].ToObject<Dictionary<string, JObject>>();
                    }
                    catch (Exception) { }
                    if (matchsTypeJson != null && matchsTypeJson.Any())
                    {
                        try
                        {
                            // Each type is converted on its own. A bad one is logged and skipped,
                            // so the list keeps only the types that parsed.
                            foreach (var gameSettingsJson in matchsTypeJson.Values)
                            {
                                try
                                {
                                    var gameSettingsBackupJson = gameSettingsJson.ToObject<GameSettingsInBackupJson>();
                                    retrievedMatchTypes.Add(new GlobalGameSettings(gameSettingsBackupJson));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log("Erreur lors de la récupération d'un type de match." + ex);
                                }
                            }
                            return new FindMatchmakingGameResult(retrievedMatchTypes);
                        }
                        catch (Exception ex)
                        {
                            return new FindMatchmakingGameResult("La liste de types de matchs retournée par le serveur n'est pas valide.\n\nErreur : " + ex);
                        }
                    }

                    return new FindMatchmakingGameResult(retrievedMatchTypes);
                }

                // Match mode needs at least one of "id_match" or "match"; a reply with neither is
                // refused.
                if (!htmlData.ContainsKey("id_match") && !htmlData.ContainsKey("match"))
                {
                    return new FindMatchmakingGameResult("Le match retourné par le serveur n'est pas valide.");
                }

                try
                {
                    // An id of 0 returns an empty type list, the documented no-match result. If
                    // "id_match" is absent or not numeric, the cast throws and the catch below
                    // reports an invalid match.
                    int matchId = (int)postRequestResult.HtmlData["id_match"];
                    if (matchId == 0)
                    {
                        return new FindMatchmakingGameResult(new List<GlobalGameSettings>());
                    }

                    var match = (JObject)postRequestResult.HtmlData["match"];
                    // Fields are read as in GetMatch but without a tournament id; any bad field
                    // ends in the catch below.
                    List<int> cumuls = match["cumuls"].ToObject<List<int>>();
                    DateTime start = Tools.DateTools.ConvertToDateTime((string)match["date_debut"]);
                    DateTime? end = !string.IsNullOrEmpty((string)match["date_fin"]) ? Tools.DateTools.ConvertToDateTime((string)match["date_fin"]) : null;
                    MatchState state = (MatchState)(int)match["etat"];
                    DateTime? adjourningDate = match.ContainsKey("date_ajournement") ? Tools.DateTools.ConvertToDateTime((string)match["date_ajournement"]) : null;
                    GameContextBackupJson gameContextBackupJson =
                        state != MatchState.ENDED && state != MatchState.CANCELED ? match["contexte"].ToObject<GameContextBackupJson>() : null;
                    List<PlayerInfoInBackupJson> playersInfos = PlayerInfoInBackupJson.ReadList(match["joueurs"]);
                    Msb matchSettings = match["parametres"].ToObject<Msb>();
                    GameWithRoundSettingsBackupJson gameSettingsBackup = match["partie"].ToObject<GameWithRoundSettingsBackupJson>();

                    // Matchmaking always yields a delayed-game info, so Msb is expected to be the
                    // delayed settings type; otherwise the "as" cast passes null settings.
                    return new FindMatchmakingGameResult(new RetrievedDgClassicMatchInfo<GameWithRoundSettingsBackupJson>(start, end, state,
                        matchId, adjourningDate, gameContextBackupJson, playersInfos, matchSettings as MatchDgSettingsBackupJson, gameSettingsBackup, cumuls));
                }
                catch (Exception ex)
                {
                    return new FindMatchmakingGameResult("Le match retourné par le serveur n'est pas valide.\n\nErreur : " + ex);
                }
            }

            // Returned without any request when backup is disabled.
            return new FindMatchmakingGameResult("La connexion au serveur RenneTo n'est pas active.");
        }

        /// <summary>
        /// Tente de nettoyer les matchs en différé selon le type de nettoyage donné. Retourne la liste des matchs nettoyés,
        /// ou un message d'erreur si l'opération de nettoyage a échoué.
        /// </summary>
        public static async Task<CleanedDgMatchsResponse> TryCleanDgMatchs(DgCleaningType dgCleaningType)
        {
            JObject htmlData = null;
            string errorMessage = null;

            try
            {
                // DgCleaningTypeHelper.GetKey maps the cleaning type to the text sent under
                // "nettoyer". There is no enableBackup flag, so the request is always sent.
                var urlParams = new Dictionary<string, string>()
                {
                    { "action", "nettoyage" },
                    { "nettoyer", DgCleaningTypeHelper.GetKey(dgCleaningType) }
                };
                urlParams = urlParams.Concat(Tools.ConnectionTool.GetGlobalApiParamsDict)
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                htmlData = await Tools.ConnectionTool.SendPostRequest(SUB_URL_API_CLASSIC_BACKUP, urlParams);
            }
            catch (Exception ex)
            {
                // Same error mapping as elsewhere: exception text when online, the not-connected
                // message otherwise.
                errorMessage = Tools.ConnectionTool.IsConnectedToTheInternet() ? ex.Message : Tools.ConnectionTool.NotConnectedMessage;
            }

            if (errorMessage != null)
            {
                return new CleanedDgMatchsResponse(errorMessage);
            }
            if (htmlData == null)
            {
                return new CleanedDgMatchsResponse("Le serveur a retourné une réponse vide.");
            }

            // Le nettoyage a été accepté
            if (!htmlData.ContainsKey("ok"))
            {
                return new CleanedDgMatchsResponse("Le serveur a retourné une réponse invalide.");
            }
            if (!Boolean.TryParse((string)htmlData["ok"], out bool isOk))
            {
                return new CleanedDgMatchsResponse("Le serveur a retourné une réponse invalide.");
            }

            // Le nettoyage n'a pas été accepté
            if (!isOk)
            {
                if (!htmlData.ContainsKey("erreur"))
                {
                    return new CleanedDgMatchsResponse("Le serveur a retourné une réponse invalide.");
                }
                string errorStr = (string)htmlData["erreur"];
                return new CleanedDgMatchsResponse(string.IsNullOrEmpty(errorStr) ? "Le serveur a retourné une réponse invalide." : errorStr);
            }

            // Le nettoyage a été accepté.
            if (!htmlData.ContainsKey("matchs"))
            {
                return new CleanedDgMatchsResponse("Le serveur n'a pas retourné la liste des matchs nettoyés.");
            }

            var matchsJson = htmlData["matchs"];
            Dictionary<int, List<string>> cleanedMatchs;
            try
            {
                // Expected as an object keyed by integer match id, with a list of strings for
                // each. Keys must parse as ints, e.g. {"7": ["x"]} gives 7 → ["x"].
                cleanedMatchs = matchsJson.ToObject<Dictionary<int, List<string>>>();
            }
            catch (Exception)
            {
                // An unreadable list becomes an empty dictionary, so the result looks like nothing
                // was cleaned rather than an error.
                cleanedMatchs = new Dictionary<int, List<string>>();
            }

            return new CleanedDgMatchsResponse(cleanedMatchs);
        }
    }
}
