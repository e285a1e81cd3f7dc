/*
 * Builds the macOS activation and extension request URLs and checks the device id field of server
 * data against this machine's unique id. GetActivationKeyUrl returns an error message with a null
 * url on the first missing device value. On success it returns null with the url set.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Tools;

namespace Platforms.Mac
{
    public class MacSecurityTool : SecurityTool
    {
        protected override string CheckSystemValues(JObject data)
        {
            return CheckStringDataValue(data, "id_appareil", PlatformDependant.Get().UniqueId);
        }

        public override string GetActivationKeyUrl(string activationKey, out string url, string lastName = null, string firstName = null, string email = null)
        {
            url = null;

            var osType = PlatformDependant.Get().OsType;
            var deviceName = PlatformDependant.Get().DeviceName;
            var deviceModel = PlatformDependant.Get().DeviceModel;
            var deviceUniqueId = PlatformDependant.Get().UniqueId;

            if (string.IsNullOrEmpty(osType))
            {
                return "Le type de système d'exploitation n'a pas pu être déterminé.";
            }

            if (string.IsNullOrEmpty(deviceName))
            {
                return "Le nom de l'appareil n'a pas pu être déterminé.";
            }

            // The model is required even though it is not part of the URL.
            if (string.IsNullOrEmpty(deviceModel))
            {
                return "Le modèle de l'appareil n'a pas pu être déterminé.";
            }

            if (string.IsNullOrEmpty(deviceUniqueId))
            {
                return "L'ID unique de l'appareil n'a pas pu être déterminé.";
            }

            var personalInfoData = "";
            // Personal fields are added only when all three are non-empty.
            if (!string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(email))
            {
                personalInfoData =
                    $"&nom={WebUtility.UrlEncode(lastName)}&prenom={WebUtility.UrlEncode(firstName)}&email={WebUtility.UrlEncode(email)}";
            }

            // PAS de android, ni model, ni osv
            url =
                $"{UrlApiDuplitopActivateKey}?action=activer&cle={WebUtility.UrlEncode(activationKey.ToUpper())}&mhn={WebUtility.UrlEncode(deviceName)}&device_type={WebUtility.UrlEncode("desktop")}&id_appareil={WebUtility.UrlEncode(deviceUniqueId)}{personalInfoData}&{ConnectionTool.GetGlobalApiParams}";
            // The built URL upper-cases the key and sends device_type as the literal desktop,
            // whatever DeviceType returns.
            return null;
        }

        protected override string GetExtensionKeyUrl(string license, string jti)
        {
            // Unlike the iOS request, this extension request carries no device name.
            return $"{UrlApiDuplitopActivateKey}?action=prolonger&code={WebUtility.UrlEncode(license)}&jti={WebUtility.UrlEncode(jti)}&{ConnectionTool.GetGlobalApiParams}";
        }
    }
}
