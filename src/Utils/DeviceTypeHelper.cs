/*
 * Maps each known device type to a lowercase platform string, and falls back to "unknown" for any
 * other value.
 */
namespace Utils
{
    public static class DeviceTypeHelper
    {
		public static string GetDeviceTypeStr(DeviceType deviceType)
		{
			switch (deviceType)
			{
				case DeviceType.Android:
					return"android";
				case DeviceType.Ios:
					return"ios";
				case DeviceType.Windows:
					return"windows";
				case DeviceType.MacOs:
					return"macos";
				default:
					return "unknown";
			}
		}

    }
}
