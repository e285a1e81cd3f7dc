/*
 * Keeps a list of picker buttons and, on a click, makes the clicked button the only checked one.
 * In radio mode a checked button cannot be unchecked; otherwise clicking it clears it.
 * forceIfLocked routes each change through UpdateState, which keeps every button's lock while also
 * updating its locked-checked value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Modal
{
  public class CustomPickerLayout : MonoBehaviour
  {
    [SerializeField] public GameObject customPickerButtonPrefab;

    public bool IsRadioButtonMode { get; set; } = true;
    public List<CustomPickerButton> Buttons { get; set; } = new List<CustomPickerButton>();

    public void ClearLayout()
    {
      // The list is emptied before the children are destroyed; Destroy only takes effect at the
      // end of the frame, so the child objects still exist right after this call.
      Buttons?.Clear();

      DestroyPickerButtons();
    }

    protected virtual void DestroyPickerButtons()
    {
      foreach (Transform child in gameObject.transform)
        Destroy(child.gameObject);
    }

    protected CustomPickerButton GetButtonAt(int buttonIndex)
    {
      return Buttons[buttonIndex];
    }

    public void ButtonClicked(CustomPickerButton clickedButton, bool forceIfLocked = false)
    {
      if (clickedButton.IsChecked)
      {
        // If radio buttons, we should never be able to uncheck the checked button.
        if (!IsRadioButtonMode)
        {
          if (forceIfLocked)
            clickedButton.UpdateState(false, !clickedButton.IsButtonEnabled);
          else
            clickedButton.SetChecked(false);
        }
      }
      else
      {
        // Checking a button unchecks every other one in both modes, e.g. clicking index 2 while 0
        // is checked leaves only 2 checked.
        if (forceIfLocked)
          clickedButton.UpdateState(true, !clickedButton.IsButtonEnabled);
        else
          clickedButton.SetChecked(true);
        for (var i = 0; i < Buttons.Count; i++)
        {
          CustomPickerButton currentCheckbox = GetButtonAt(i);
          if (currentCheckbox != clickedButton)
          {
            if (forceIfLocked)
              currentCheckbox.UpdateState(false, !currentCheckbox.IsButtonEnabled);
            else
              currentCheckbox.SetChecked(false);
          }
        }
      }
    }

    /// <summary>
    /// Returns the first checked index, or -1 when none is checked.
    /// </summary>
    public int GetCheckedButtonIndex()
    {
      for (var i = 0; i < Buttons.Count; i++)
      {
        if (Buttons[i].IsChecked)
          return i;
      }

      return -1;
    }

    protected void AddButton(CustomPickerButton button)
    {
      Buttons.Add(button);
    }
  }
}
