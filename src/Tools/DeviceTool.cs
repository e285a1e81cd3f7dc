/*
 * Reads the screen orientation from Unity's device Screen and switches the display between never
 * sleeping and the system sleep setting.
 */
using UnityEngine;
using Screen = UnityEngine.Device.Screen;

namespace Tools
{
    public static class DeviceTool
    {
        public static bool IsTinyScreen => false;

        public static bool IsLandscape => Screen.width > Screen.height;

        public static void LockScreenOn(bool screenOn)
        {
            Screen.sleepTimeout = screenOn ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
        }
    }
}
