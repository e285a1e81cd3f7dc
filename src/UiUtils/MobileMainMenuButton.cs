/*
 * Sets a main menu button's preferred height in Awake: 200 on phones and 300 on other devices. The
 * same value is also exposed statically for other layout code.
 */
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class MobileMainMenuButton : MonoBehaviour
    {
        public const int TinyScreenHeight = 200;
        public const int NormalScreenHeight = 300;
        public LayoutElement layoutElement;

        public static int Height => PlatformTool.IsPhone ? TinyScreenHeight : NormalScreenHeight;

        private void Awake()
        {
            layoutElement.preferredHeight = Height;
        }
    }
}
