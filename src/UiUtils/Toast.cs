/*
 * Shows a toast message and hides it after a delay taken from ToastManager. Each new call cancels
 * the previous timer so the latest message gets its full time, and Dismiss cancels the timer and
 * hides the toast right away.
 */
using System.Collections;
using Managers;
using TMPro;
using Tools;
using UnityEngine;

namespace UiUtils
{
    public class Toast: MonoBehaviour
    {
        public GameObject toast;
        public TextMeshProUGUI text;

        public void InitAndDisplay(string message, bool isVeryLong = false)
        {
            StopAllCoroutines();

            text.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            text.text = message;

            Display(true);
            StartCoroutine(AutoDismiss(ToastManager.GetToastTime(isVeryLong)));
        }

        private IEnumerator AutoDismiss(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Dismiss();
        }

        private void Display(bool display)
        {
            toast.SetActive(display);
        }

        public void Dismiss()
        {
            StopAllCoroutines();
            Display(false);
        }
    }
}
