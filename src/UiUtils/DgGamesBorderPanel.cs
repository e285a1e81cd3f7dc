/*
 * Sets the layout padding once at Awake: none on mobile, 20/10/20/20 otherwise.
 */
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class DgGamesBorderPanel : MonoBehaviour
    {
        public VerticalLayoutGroup layout;

        private void Awake()
        {
            layout.padding = PlatformTool.IsMobile ? new RectOffset(0, 0, 0, 0) : new RectOffset(20, 10, 20, 20);
        }
    }
}
