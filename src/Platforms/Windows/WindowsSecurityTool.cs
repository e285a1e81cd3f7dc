/*
 * Checks that the device identity stored in a token matches this machine, and builds the
 * activation and extension URLs. The identity check tries the MUID first and falls back to the CPU
 * hash and the volume hash. The URL builders read each identifier from PlatformDependant and
 * URL-encode every parameter.
 */
using System;
using System.Net;
using Tools;
using Utils;

namespace Platforms.Windows
{
    public class WindowsSecurityTool : SecurityTool
    {
        private const string CPUHashKey = "cpu_hash";
        private const string VolumeHashKey = "volume_hash";
        private const string MuidKey = "muid";
        
        /// <summary>
        /// Returns null when the token is accepted, else a message. It passes when the MUID check
        /// passes, or when both hashes pass; a CPU failure returns its message without checking the
        /// volume hash.
        /// </summary>
        protected override string? CheckSystemValues(Newtonsoft.Json.Linq.JObject data)
        {
            // Check MUID
            var res = CheckStringDataValue(data, MuidKey, PlatformDependant.Get().MachineGuid);
            if (res != null)
            {
                // MUID mismatch: check CPU hash
                res = CheckIntDataValue(data, CPUHashKey, PlatformDependant.Get().CpuHash);
                if (res != null)
                    return res;

                // Check volume hash
                res = CheckIntDataValue(data, VolumeHashKey, PlatformDependant.Get().VolumeHash);
            }

            return res;
        }

        /// <summary>
        /// Returns null on a match, else a French message naming the key in upper case.
        /// </summary>
        private static string? CheckIntDataValue(Newtonsoft.Json.Linq.JObject data, string key, int expectedValue)
        {
            if (!data.ContainsKey(key))
            {
                return "Le jeton ne contient pas les données attendues (donnée " + key.ToUpper() + " non trouvée).";
            }

            try
            {
                // The token value is parsed from its text, so a number 123 and a string "123" are
                // both accepted.
                var isNumeric = int.TryParse(data[key].ToString(), out int jsonValue);
                if (!isNumeric)
                    return "Le jeton ne contient pas les données attendues (donnée " + key.ToUpper() +
                           " invalide).";

                if (jsonValue != expectedValue)
                {
                    // Ajout 06/06/2023 -> Cas particulier où la valeur retournée par le hook DeviceID n'est pas la même sur différentes versions
                    // sans que cela informe d'une erreur de sécurité.
                    // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                    bool unknownException = true;
                    if (key.Equals(VolumeHashKey))
                    {
                        // Example: a token value of 100 is accepted against a computed 65636 or
                        // -65436, but not against 101.
                        if ((jsonValue + 65536 == expectedValue) || (jsonValue - 65536 == expectedValue))
                            unknownException = false;
                    }

                    if (unknownException)
                        return "Le jeton ne contient pas les données attendues (donnée " + key.ToUpper() +
                               " différente).";
                }
            }
            catch (InvalidCastException e)
            {
                Logger.Log(e.ToString());
                return "La donnée " + key.ToUpper() + " du jeton ne figure pas sous forme d'entier dans le jeton";
            }

            return null;
        }

        public override string? GetActivationKeyUrl(string activationKey, out string url, string? lastName = null, string? firstName = null, string? email = null)
        {
            // url is set first so that every error return leaves it null.
            url = null!;
            var osType = PlatformDependant.Get().OsType;
            var deviceName = PlatformDependant.Get().DeviceName;
            var deviceModel = PlatformDependant.Get().DeviceModel;
            var cpuHash = PlatformDependant.Get().CpuHash;
            var volumeHash = PlatformDependant.Get().VolumeHash;
            var muid = PlatformDependant.Get().MachineGuid;

            if (string.IsNullOrEmpty(osType))
            {
                return "Le type de système d'exploitation n'a pas pu être déterminé.";
            }

            if (string.IsNullOrEmpty(deviceName))
            {
                return "Le nom de l'appareil n'a pas pu être déterminé.";
            }

            if (string.IsNullOrEmpty(deviceModel))
            {
                return "Le modèle de l'appareil n'a pas pu être déterminé.";
            }

            // A blank MUID is tolerated while both hashes are nonzero; it is an error only when a
            // hash is also zero.
            if (string.IsNullOrWhiteSpace(muid))
            {
                if (cpuHash == 0 || volumeHash == 0)
                {
                    return "L'identifiant de l'appareil n'a pas pu être déterminé (" + muid + "/" + cpuHash + "/" +
                           volumeHash + ")";
                }
            }

            var webParamUserInfos = "";
            // The user fields are sent only when all three are non-empty.
            if (!string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(email))
            {
                webParamUserInfos = "&nom=" + WebUtility.UrlEncode(lastName) +
                                    "&prenom=" + WebUtility.UrlEncode(firstName) +
                                    "&email=" + WebUtility.UrlEncode(email);
            }

            // The key is upper-cased before encoding, e.g. abc-1 is sent as ABC-1; on success the
            // method returns null with url set.
            url = UrlApiDuplitopActivateKey +
                  "?action=activer" +
                  "&cle=" + WebUtility.UrlEncode(activationKey.ToUpper()) +
                  "&cpu_hash=" + WebUtility.UrlEncode(cpuHash.ToString()) +
                  "&volume_hash=" + WebUtility.UrlEncode(volumeHash.ToString()) +
                  "&muid=" + WebUtility.UrlEncode(muid) +
                  "&mhn=" + WebUtility.UrlEncode(deviceName) +
                  "&device_type=" + WebUtility.UrlEncode("desktop") +
                  webParamUserInfos +
                  "&" + ConnectionTool.GetGlobalApiParams;

            return null;
        }

        protected override string GetExtensionKeyUrl(string licenseOrClubCode, string jti)
        {
            // The extension URL identifies the device by MUID only, without the hashes.
            return UrlApiDuplitopActivateKey +
                "?action=prolonger" +
                "&code=" + WebUtility.UrlEncode(licenseOrClubCode) +
                "&jti=" + WebUtility.UrlEncode(jti) +
                "&muid=" + WebUtility.UrlEncode(PlatformDependant.Get().MachineGuid) +
                "&" + ConnectionTool.GetGlobalApiParams;
        }
    }
}
