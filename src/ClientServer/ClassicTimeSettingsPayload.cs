/*
 * Carries classic time settings for a room next to the chrono options held by TimeSettingsPayload.
 * The JSON constructor lets the base read its part, then deserializes time_settings with ToObject,
 * so that key must be present.
 */
using Game;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class ClassicTimeSettingsPayload : TimeSettingsPayload
	{
		public const string TIME_SETTINGS_KEY = "time_settings";

		public ClassicTimeSettingsPayload(string gameRoomId, ClassicTimeSettings timeSettings, ChronoOptions chronoOptions) :
		base(gameRoomId, chronoOptions)
		{
			this.TimeSettings = timeSettings;
		}

		[JsonConstructor]
		public ClassicTimeSettingsPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.TimeSettings = json[TIME_SETTINGS_KEY].ToObject<ClassicTimeSettings>();
		}

		[JsonProperty(TIME_SETTINGS_KEY)]
		public ClassicTimeSettings TimeSettings { get; set; }
	}
}
