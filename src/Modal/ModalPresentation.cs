/*
 * Exposes a serialized content RectTransform through a read-only property.
 */
using UnityEngine;

namespace Modal
{
    public class ModalPresentation : MonoBehaviour
    {
        [SerializeField] private RectTransform content;
        public RectTransform Content => content;
    }
}
