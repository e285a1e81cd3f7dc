/*
 * Builds the Android activation and extension request URLs and checks the device id field of
 * server data against this device's unique id. GetActivationKeyUrl returns an error message with a
 * null url when a device value is missing. On success it returns null with the url set.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Tools;
using UnityEngine;

namespace Platforms.Android
{
    public class AndroidSecurityTool : SecurityTool
    {
        protected override string CheckSystemValues(JObject data)
        {
            return CheckStringDataValue(data, "id_appareil", PlatformDependant.Get().UniqueId);
        }

        public override string GetActivationKeyUrl(string activationKey, out string url, string lastName = null, string firstName = null, string email = null)
        {
            url = null;

            var osType = PlatformDependant.Get().OsType;
            var deviceModel = PlatformDependant.Get().DeviceModel;
            var deviceType = PlatformDependant.Get().DeviceType;
            var deviceUniqueId = PlatformDependant.Get().UniqueId;

            // deviceType is not validated, and osType is validated even though it is not put in
            // the URL.
            if (string.IsNullOrEmpty(osType))
            {
                return "Le type de système d'exploitation n'a pas pu être déterminé.";
            }

            if (string.IsNullOrEmpty(deviceModel))
            {
                return "Le modèle de l'appareil n'a pas pu être déterminé.";
            }

            if (string.IsNullOrEmpty(deviceUniqueId))
            {
                return "L'ID unique de l'appareil n'a pas pu être déterminé.";
            }

            var personalInfoData = "";
            // Name and email are sent only when all three values are non-empty; a single empty one
            // drops the whole group.
            if (!string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(email))
            {
                personalInfoData =
                    $"&nom={WebUtility.UrlEncode(lastName)}&prenom={WebUtility.UrlEncode(firstName)}&email={WebUtility.UrlEncode(email)}";
            }

            // The key is upper-cased before encoding, so "ab12" is sent as cle=AB12; a null key
            // throws here. The shared API parameters follow a final separator.
            url =
                $"{UrlApiDuplitopActivateKey}?action=activer&cle={WebUtility.UrlEncode(activationKey.ToUpper())}&model={WebUtility.UrlEncode(deviceModel)}&device_type={WebUtility.UrlEncode(deviceType)}&id_appareil={WebUtility.UrlEncode(deviceUniqueId)}{personalInfoData}&{ConnectionTool.GetGlobalApiParams}";
            return null;
        }

        protected override string GetExtensionKeyUrl(string licenseOrClubCode, string jti)
        {
            // The extension request sends the licence or club code and the token id with
            // action=prolonger, and includes no device values.
            return $"{UrlApiDuplitopActivateKey}?action=prolonger&code={WebUtility.UrlEncode(licenseOrClubCode)}&jti={WebUtility.UrlEncode(jti)}&{ConnectionTool.GetGlobalApiParams}";
        }
    }
}
