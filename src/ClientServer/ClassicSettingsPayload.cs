/*
 * Wraps room settings in two concrete payloads over one abstract base. Each subclass stores its
 * own settings type under its own JSON key and returns it through the abstract Settings property.
 * Callers can therefore read ClassicBaseSettings without knowing which payload arrived.
 */
using Game;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public abstract class ClassicBaseSettingsPayload : SettingsPayload
	{
		/// <summary>
		/// Each subclass returns its stored settings object here, so the value follows later
		/// assignments to that property.
		/// </summary>
		public abstract ClassicBaseSettings Settings { get; }

		public ClassicBaseSettingsPayload(string gameRoomId, bool a) : base(gameRoomId, false)
		{
		}

		[JsonConstructor]
		public ClassicBaseSettingsPayload(string payloadJson) : base(payloadJson)
		{
			JObject.Parse(payloadJson);
		}
	}

	[System.Serializable]
	public class ClassicSettingsPayload : ClassicBaseSettingsPayload
	{
		/// <summary>
		/// Differs from the dg key below; each JSON constructor reads only its own key, which must
		/// be present.
		/// </summary>
		public const string SETTINGS_KEY = "classic_settings";

		public ClassicSettingsPayload(string gameRoomId, ClassicSettings settings) : base(gameRoomId, false)
		{
			this.ClassicSettings = settings;
		}

		[JsonConstructor]
		public ClassicSettingsPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.ClassicSettings = json[SETTINGS_KEY].ToObject<ClassicSettings>();
		}

		[JsonProperty(SETTINGS_KEY)]
		public ClassicSettings ClassicSettings { get; set; }

		/// <summary>
		/// Exposes the stored ClassicSettings through the base-typed property.
		/// </summary>
		public override ClassicBaseSettings Settings => ClassicSettings;
	}

	[System.Serializable]
	public class ClassicDgSettingsPayload : ClassicBaseSettingsPayload
	{
		public const string SETTINGS_KEY = "classic_dg_settings";

		public ClassicDgSettingsPayload(string gameRoomId, ClassicDgSettings settings) : base(gameRoomId, false)
		{
			this.ClassicDgSettings = settings;
		}

		[JsonConstructor]
		public ClassicDgSettingsPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.ClassicDgSettings = json[SETTINGS_KEY].ToObject<ClassicDgSettings>();
		}

		[JsonProperty(SETTINGS_KEY)]
		public ClassicDgSettings ClassicDgSettings { get; set; }

		/// <summary>
		/// Exposes the stored ClassicDgSettings through the same base-typed property.
		/// </summary>
		public override ClassicBaseSettings Settings => ClassicDgSettings;
	}
}
