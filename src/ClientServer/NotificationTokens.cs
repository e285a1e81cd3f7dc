/*
 * Maps one row of the "tokens" table, keyed by license number, that stores a device-id-to-token
 * map as a single JSON string column. TokensByDeviceId deserializes a fresh dictionary on each
 * read. ReplaceOrAdd and RemoveTokens edit that copy and write it back as JSON. ReplaceOrAdd keeps
 * each token tied to one device only.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ClientServer
{
    [Utils.Table("tokens")]
    public class NotificationTokens
    {
        public const string TABLE_NAME = "tokens";

        private NotificationTokens(string licenseNumber, Dictionary<string, string> tokensByDeviceId)
        {
            LicenseNumber = licenseNumber;
            TokensByDeviceIdJson = JsonConvert.SerializeObject(tokensByDeviceId);
        }

        /// <summary>
        /// Starts the map with a single device and token.
        /// </summary>
        public NotificationTokens(string licenseNumber, string deviceId, string token) : this(licenseNumber,
            new Dictionary<string, string> { { deviceId, token } })
        {
        }

        /// <summary>
        /// Leaves both properties unset.
        /// </summary>
        public NotificationTokens()
        {
        }

        [Utils.PrimaryKey]
        [Utils.Column("license_num")]
        public string LicenseNumber { get; set; }

        [Utils.Column("tokens_by_id")]
        public string TokensByDeviceIdJson { get; set; }

        /// <summary>
        /// Returns a new dictionary on each access, so edits made to it are lost unless the JSON is
        /// written back.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> TokensByDeviceId =>
            JsonConvert.DeserializeObject<Dictionary<string, string>>(TokensByDeviceIdJson);

        /// <summary>
        /// Example: with {"A":"t1","B":"t2"}, ReplaceOrAdd("C","t1") drops A, which held the same
        /// token, and adds C, giving {"B":"t2","C":"t1"}. ToList takes the keys first so removal
        /// does not change the dictionary while it is enumerated.
        /// </summary>
        public void ReplaceOrAdd(string deviceId, string token)
        {
            Dictionary<string, string> tokensById = TokensByDeviceId;

            foreach (string otherTokenKey in tokensById
                         .Where(item => item.Key != deviceId && item.Value == token)
                         .Select(item => item.Key)
                         .ToList())
            {
                tokensById.Remove(otherTokenKey);
            }

            if (tokensById.ContainsKey(deviceId))
            {
                tokensById[deviceId] = token;
            }
            else
            {
                tokensById.Add(deviceId, token);
            }

            TokensByDeviceIdJson = JsonConvert.SerializeObject(tokensById);
        }

        /// <summary>
        /// Removes every device whose token appears in tokensToRemove; Contains runs once per
        /// entry, so the input is enumerated once per device.
        /// </summary>
        public void RemoveTokens(IEnumerable<string> tokensToRemove)
        {
            Dictionary<string, string> tokensById = TokensByDeviceId;
            foreach (KeyValuePair<string, string> kvp in tokensById
                         .Where(kvp => tokensToRemove.Contains(kvp.Value))
                         .ToList())
            {
                tokensById.Remove(kvp.Key);
            }
            TokensByDeviceIdJson = JsonConvert.SerializeObject(tokensById);
        }
    }
}
