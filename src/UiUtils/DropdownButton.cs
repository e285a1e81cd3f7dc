/*
 * Every frame, checks whether the Button's interactable flag has changed and recolours the expand
 * icon when it does. The icon is black while the button is interactable and the primary colour
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class DropdownButton : MonoBehaviour
    {
        public GameObject expandImageGameObject;

        private Button Button { get; set; }
        private Image  ExpandImage { get; set; }
        private bool   IsInteractable { get; set; }

        private void Awake()
        {
            Button = transform.gameObject.GetComponent<Button>();

            ExpandImage = expandImageGameObject.GetComponent<Image>();

            // IsInteractable starts false, so the icon starts in the primary colour until the
            // first Update sees an interactable button.
            UpdateAspect();
        }

        private void Update()
        {
            if (IsInteractable != Button.interactable)
            {
                IsInteractable = Button.interactable;
                UpdateAspect();
            }
        }

        private void UpdateAspect()
        {
            ExpandImage.color = IsInteractable ? Color.black : Colors.PrimaryColor;
        }
    }
}
