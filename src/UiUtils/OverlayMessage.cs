/*
 * Shows a message overlay that hides itself after four seconds or when clicked; a click first runs
 * the action passed to InitAndDisplay.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using static Tools.TextTool;

namespace UiUtils
{
    public class OverlayMessage : MonoBehaviour
    {
        public GameObject overlayMessage;
        
        public TextMeshProUGUI text;

        private Action ClickAction { get; set; }

        public void InitAndDisplay(string message, Action clickAction)
        {
            // Cancelling the previous timer keeps it from closing this newer message before its
            // own four seconds.
            StopAllCoroutines();
            
            // Each call replaces the stored action, so a click runs only the action from the
            // latest message.
            ClickAction = clickAction;
            
            text.font = GetFontAsset(DefaultPlainTextFontType);
            text.text = message;
            
            Display(true);
            
            StartCoroutine(AutoDismiss(4));
        }

        private IEnumerator AutoDismiss(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Dismiss();
        }
        
        private void Display(bool display)
        {
            overlayMessage.SetActive(display);
        }

        public void Dismiss()
        {
            StopAllCoroutines();
            Display(false);
        }

        public void OverlayMessageClicked()
        {
            ClickAction?.Invoke();
            Dismiss();
        }
    }
}
