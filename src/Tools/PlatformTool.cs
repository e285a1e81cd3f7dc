/*
 * Derives every platform flag from the single DeviceType value. Because DeviceType returns MacOs,
 * IsMacOs and IsDesktop are true, and IsMobile, IsPhone and IsTablet are false. Mobile devices are
 * split into phones and tablets by DeviceTool.IsTinyScreen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace Tools {
	public static class PlatformTool
    {
        public static Utils.DeviceType DeviceType => Utils.DeviceType.MacOs;
        public static string DeviceTypeStr => Utils.DeviceTypeHelper.GetDeviceTypeStr(DeviceType);

        public static bool IsAndroid => DeviceType == Utils.DeviceType.Android;
        public static bool IsIos     => DeviceType == Utils.DeviceType.Ios;
        public static bool IsWindows => DeviceType == Utils.DeviceType.Windows;
        public static bool IsMacOs   => DeviceType == Utils.DeviceType.MacOs;

        public static bool IsDesktop => IsWindows || IsMacOs;
        public static bool IsMobile  => !IsDesktop;

        public static bool IsPhone => IsMobile && Tools.DeviceTool.IsTinyScreen;
        public static bool IsTablet => IsMobile && !IsPhone;
    }
}
