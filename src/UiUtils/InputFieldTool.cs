/*
 * Clears the current EventSystem selection, if an EventSystem exists, so no UI element stays
 * selected.
 */
using UnityEngine.EventSystems;

namespace UiUtils
{
    public class InputFieldTool
    {
        public static void Unselect()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
}
