/*
 * Carries a device id and its notification token, either set directly or read from the "device_id"
 * and "token" keys of a JSON payload.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	public class NotificationTokenPayload : Payload
	{
		private const string DEVICE_ID_KEY = "device_id";
		private const string TOKEN_KEY = "token";

		public NotificationTokenPayload(string deviceId, string token)
		{
			DeviceId = deviceId;
			Token = token;
		}

		[JsonConstructor]
		public NotificationTokenPayload(string payloadJson)
		{
			JObject dataWrapper = JObject.Parse(payloadJson);
			// A missing key leaves the property null instead of throwing.
			DeviceId = (string)dataWrapper[DEVICE_ID_KEY];
			Token = (string)dataWrapper[TOKEN_KEY];
		}

		[JsonProperty(DEVICE_ID_KEY)]
		public string DeviceId { get; set; }

		[JsonProperty(TOKEN_KEY)]
		public string Token { get; set; }
	}
}
