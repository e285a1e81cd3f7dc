/*
 * Reads backup player JSON into typed player-info objects. The converter picks the user kind from
 * which identifying key is present, checking "bot", then "licence", then "login". It picks the
 * shape from the requested type or from the presence of a "prenom" key. It then builds a licensed,
 * unlicensed or bot object in either the plain or the detailed form. For the bot detailed form,
 * the first name comes from the bot id rather than from the JSON. Writing is switched off, so the
 * converter takes part only in reading.
 */
using System;
using Board;
using Game;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tools;

namespace ServerBackup
{
    /// <summary>
    /// Detailed player info for a bot, whose id is the bot id.
    /// </summary>
    [Serializable]
    public class BotPlayerInfoInBackupJson : PlayerInfoInBackupJson
    {
        public BotPlayerInfoInBackupJson(string botId, string argbHexaColor, string handLetters, string firstName,
                                         string lastName, int playerStateInt, int teamId, int forfeitRoundNum) : base(
            argbHexaColor, handLetters, firstName, lastName, playerStateInt, teamId, forfeitRoundNum)
        {
            BotId = botId;
            // Set after the base constructor runs, so it replaces the first name passed in; a
            // "prenom" value in the JSON never survives for a bot.
            FirstName = ClientServer.OnlineBotHelper.GetBotName(BotId);
        }

        [JsonProperty("bot")]
        public string BotId { get; set; }

        public override bool IsBot => true;

        public override string Id => BotId;

        /// <summary>
        /// AssertTool.ShouldNotBeCalled marks this path as not expected for bots, and the caller
        /// receives null.
        /// </summary>
        public override PlayerInfoInBackupJson BuildPlayerInfoIn(string firstName, string lastName, int playerStateInt,
                                                                 int teamId, int forfeitRoundNum)
        {
            AssertTool.ShouldNotBeCalled();
            return null;
        }
    }

    public class PlayerInfoBackupJsonConverter : JsonConverter
    {
        /// <summary>
        /// Accepts only the exact base type, not its subclasses.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(PlayerInfoBackupJson) == objectType;

        public override object ReadJson(global::Newtonsoft.Json.JsonReader reader, Type objectType,
                                        [CanBeNull] object existingValue, JsonSerializer serializer)
        {
            // Load the fields list of the current json object into a dictionary
            // based on the field names.
            var jsonObject = JObject.Load(reader);
            // Example: a request for PlayerInfoBackupJson on {"login":"x","prenom":"y"} still
            // yields the detailed form, because "prenom" is present.
            var isPlayerInfoInBackupJson = typeof(PlayerInfoInBackupJson).IsAssignableFrom(objectType) ||
                                           jsonObject.ContainsKey("prenom");
            PlayerInfoBackupJson resultingInfo;
            // When several keys are present, the order decides: "bot" wins over "licence", which
            // wins over "login". The key's value becomes the id. If none of the keys is present, a
            // JsonSerializationException is thrown.
            if (jsonObject.TryGetValue("bot", out var botId))
                resultingInfo = isPlayerInfoInBackupJson
                                    ? BuildPlayerInfoInBackupJson(UserType.BOT, botId.ToString(), jsonObject)
                                    : BuildPlayerInfoBackupJson(UserType.BOT, botId.ToString(), jsonObject);
            else if (jsonObject.TryGetValue("licence", out var licenceNum))
                resultingInfo =
                    isPlayerInfoInBackupJson
                        ? BuildPlayerInfoInBackupJson(UserType.LICENCIE, licenceNum.ToString(), jsonObject)
                        : BuildPlayerInfoBackupJson(UserType.LICENCIE, licenceNum.ToString(), jsonObject);
            else if (jsonObject.TryGetValue("login", out var login))
                resultingInfo =
                    isPlayerInfoInBackupJson
                        ? BuildPlayerInfoInBackupJson(UserType.NOT_LICENCIE, login.ToString(), jsonObject)
                        : BuildPlayerInfoBackupJson(UserType.NOT_LICENCIE, login.ToString(), jsonObject);
            else
                throw new JsonSerializationException("Unknown type for PlayerInfoBackupJson");

            return resultingInfo;
        }

        /// <summary>
        /// Plain form: only the colour and hand letters are read, and each is null when missing.
        /// </summary>
        private static PlayerInfoBackupJson BuildPlayerInfoBackupJson(UserType type, string id, JObject jsonObject)
        {
            // Les champs sont communs à beaucoup de classes différentes (Licencie, NotLicencie, Bot), donc
            // on les lit ici pour pourvoir créer les bonnes classes ensuite

            // couleur
            string argbHexaColor = jsonObject.TryGetValue("couleur", out var couleur)
                                       ? couleur.ToString()
                                       : null;

            // chevalet
            string handLetters = jsonObject.ContainsKey("chevalet")
                                     ? jsonObject["chevalet"].ToString()
                                     : null;

            PlayerInfoBackupJson resultingInfo;
            switch (type)
            {
                case UserType.LICENCIE:
                    resultingInfo = new LicenciePlayerInfoBackupJson(id, argbHexaColor, handLetters);
                    break;
                case UserType.NOT_LICENCIE:
                    resultingInfo = new NotLicenciePlayerInfoBackupJson(id, argbHexaColor, handLetters);
                    break;
                case UserType.BOT:
                    resultingInfo = new BotPlayerInfoBackupJson(id, argbHexaColor, handLetters);
                    break;
                default:
                    // ReadJson passes only the three kinds handled above, so this branch is not
                    // reached from it.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            return resultingInfo;
        }

        /// <summary>
        /// Missing numeric fields default to PlayerGameStateIn.PLAYING, team 0 and forfeit round 0, where 0
        /// means the player did not forfeit. A present but non-numeric value makes Int32.Parse
        /// throw a FormatException.
        /// </summary>
        private static PlayerInfoBackupJson BuildPlayerInfoInBackupJson(UserType type, string id, JObject jsonObject)
        {
            // Les champs sont communs à beaucoup de classes différentes (Licencie, NotLicencie, Bot), donc
            // on les lit ici pour pourvoir créer les bonnes classes ensuite

            // couleur
            string argbHexaColor = jsonObject.TryGetValue("couleur", out var couleur)
                                       ? couleur.ToString()
                                       : null;

            // chevalet
            string handLetters = jsonObject.TryGetValue("chevalet", out var jToken)
                                     ? jToken.ToString()
                                     : null;

            // prenom
            string firstName = jsonObject.TryGetValue("prenom", out var prenom)
                                   ? prenom.ToString()
                                   : null;
            // nom
            string lastName = jsonObject.TryGetValue("nom", out var nom)
                                  ? nom.ToString()
                                  : null;
            // état
            int playerStateInt = jsonObject.TryGetValue("etat", out var token)
                                     ? Int32.Parse(token.ToString())
                                     : (int) ClientServer.PlayerGameStateIn.PLAYING;

            // id équipe
            int teamId = jsonObject.TryGetValue("id_equipe", out var r)
                             ? Int32.Parse(r.ToString())
                             : 0;

            // abandonne au coup
            int forfeitRoundNum = jsonObject.TryGetValue("abandon_coup", out var num)
                                      ? Int32.Parse(num.ToString())
                                      : 0;

            PlayerInfoBackupJson resultingInfo;
            switch (type)
            {
                case UserType.LICENCIE:
                    resultingInfo = new LicenciePlayerInfoInBackupJson(id, argbHexaColor, handLetters,
                                                                       firstName, lastName, playerStateInt, teamId,
                                                                       forfeitRoundNum);
                    break;
                case UserType.NOT_LICENCIE:
                    resultingInfo = new NotLicenciePlayerInfoInBackupJson(id, argbHexaColor, handLetters,
                                                                          firstName, lastName, playerStateInt, teamId,
                                                                          forfeitRoundNum);
                    break;
                case UserType.BOT:
                    // The JSON first name is passed here, but the bot constructor then replaces it
                    // with the name looked up from the bot id.
                    resultingInfo = new BotPlayerInfoInBackupJson(id, argbHexaColor, handLetters,
                                                                  firstName, lastName, playerStateInt, teamId,
                                                                  forfeitRoundNum);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            return resultingInfo;
        }

        /// <summary>
        /// Because CanWrite is false, Json.NET serializes these types with its default writer and
        /// never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
