// Stand-in for UnityEngine.Device.Screen: forwards to UnityEngine.Screen.
namespace UnityEngine.Device
{
    public static class Screen
    {
        public static int width => UnityEngine.Screen.width;
        public static int height => UnityEngine.Screen.height;

        /// <summary>
        /// Set-only here, while Unity also lets sleepTimeout be read.
        /// </summary>
        public static int sleepTimeout
        {
            set => UnityEngine.Screen.sleepTimeout = value;
        }
    }
}
