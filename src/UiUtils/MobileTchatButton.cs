/*
 * Shows or hides a chat button's new-message indicator by toggling the indicator image's object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class MobileTchatButton : MonoBehaviour
    {
        public Image messageIndicatorImage;

        public void EnabledIndicator(bool enable)
        {
            messageIndicatorImage.gameObject.SetActive(enable);
        }

    }
}
