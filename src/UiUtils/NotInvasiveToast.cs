/*
 * Shows a short message in a toast that hides itself after a delay supplied by ToastManager, which
 * depends on isVeryLong.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Tools.TextTool;

namespace UiUtils
{
    public class NotInvasiveToast : MonoBehaviour
    {        
        public GameObject notInvasiveToast;
        public TextMeshProUGUI text;

        public void InitAndDisplay(string message, bool isImportant = false, bool isVeryLong = false)
        {
            // Stopping the running timer first keeps an earlier toast's countdown from hiding this
            // new message early.
            StopAllCoroutines();
            
            text.font = GetFontAsset(DefaultPlainTextFontType, true);
            text.text = message;
            // Important messages use the word-not-valid color; all others use the brown color.
            text.color = isImportant ? Colors.WordIsNotValidTextColor : Colors.BrownColor;
            
            Display(true);
            
            StartCoroutine(AutoDismiss(Managers.ToastManager.GetToastTime(isVeryLong)));
        }

        private IEnumerator AutoDismiss(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Dismiss();
        }
        
        private void Display(bool display)
        {
            notInvasiveToast.SetActive(display);
        }

        public void Dismiss()
        {
            StopAllCoroutines();
            Display(false);
        }
    }
}
