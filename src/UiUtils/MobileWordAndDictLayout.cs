/*
 * Holds a reference to a word info button for other code to reach; it has no behaviour of its own.
 */
using UnityEngine;

namespace UiUtils
{
    public class MobileWordAndDictLayout : MonoBehaviour
    {
        public MobileWordInfoButton mobileWordInfoButton;
    }
}
