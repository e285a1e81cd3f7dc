/*
 * Shows and dismisses two kinds of toast: a required regular toast and an optional non-invasive
 * one, which is skipped when it is unassigned. ShowToast tidies the message and records which kind
 * was shown along with its id. TryHideToast uses that record to decide whether to dismiss and
 * which toast to dismiss.
 */
using UiUtils;
using UnityEngine;

namespace Managers
{
    public class ToastManager : MonoBehaviour
    {
        public Toast toast;
        public NotInvasiveToast notInvasiveToast;

        private string ToastId { get; set; }
        private bool IsNotInvasive { get; set; }

        public void Awake()
        {
            // Activating both toasts here and deactivating them in Start means each has been
            // active once before it is first used.
            toast.gameObject.SetActive(true);
            if (notInvasiveToast != null) notInvasiveToast.gameObject.SetActive(true);
        }

        // Init
        private void Start()
        {
            // Hide by default
            toast.gameObject.SetActive(false);
            if (notInvasiveToast != null) notInvasiveToast.gameObject.SetActive(false);
        }

        // Shows a toast temporarily
        public void ShowToast(string message,
            bool isNotInvasive = false,
            bool isImportant = false,
            bool isVeryLong = false,
            string toastId = null)
        {
            message = message?.TrimEnd();
            // Drops one trailing period but keeps an ellipsis, so "Saved. " becomes "Saved" while
            // "Wait..." stays unchanged.
            if (message != null && message.EndsWith(".") && !message.EndsWith("..."))
            {
                message = message.Substring(0, message.Length - 1);
            }

            IsNotInvasive = isNotInvasive;
            ToastId = toastId;

            if (isNotInvasive)
            {
                if (notInvasiveToast != null)
                {
                    notInvasiveToast.InitAndDisplay(message, isImportant, isVeryLong);
                }
            }
            else
            {
                toast.InitAndDisplay(message, isVeryLong);
            }
        }

        //Try hide the toast
        public void TryHideToast(string id = null)
        {
            // With an id, the toast is only dismissed when the id matches the one from the latest
            // ShowToast call; with null, whatever kind was last shown is dismissed.
            if (id != null && ToastId != id) return;
            if (IsNotInvasive)
            {
                if (notInvasiveToast != null)
                {
                    notInvasiveToast.Dismiss();
                }
            }
            else
            {
                toast.Dismiss();
            }
        }

        public void TryHideNotInvasiveToast()
        {
            if (notInvasiveToast != null)
            {
                notInvasiveToast.Dismiss();
            }
        }

        // Gets the toast time in seconds
        public static float GetToastTime(bool isVeryLong)
        {
            // Set for both regular and very long messages
            return isVeryLong ? 5f : 2.5f;
        }
    }
}
