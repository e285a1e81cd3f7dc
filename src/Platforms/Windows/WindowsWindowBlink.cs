using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Platforms.Windows
{
    /// <summary>
    /// Flashes the taskbar entry, and optionally the title bar, to draw the user's attention. Every
    /// public method does nothing outside the Windows editor or player.
    /// </summary>
    public static class WindowsWindowBlink
    {
        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_CAPTION = 1;
        private const uint FLASHW_TRAY = 2;
        private const uint FLASHW_ALL = 3;
        /// <summary>Fallback : flashe en boucle jusqu'à ce que l'utilisateur revienne sur la fenêtre.</summary>
        private const uint FLASHW_TIMERNOFG = 12;

        /// <summary>
        /// Field order and types must match the native FLASHWINFO layout, because the struct is
        /// passed by reference straight to user32.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Fait clignoter la barre des tâches / la fenêtre pour signaler la fin d'un timer.
        /// </summary>
        /// <param name="flashes">Nombre de clignotements (ignoré si FLASHW_TIMERNOFG).</param>
        /// <param name="flashCaptionToo">true = flashe aussi la barre de titre, false = seulement la tâche.</param>
        public static void Flash(int flashes = 3, bool flashCaptionToo = false)
        {
            if (!IsWindowsRuntime)
            {
                return;
            }

            var hWnd = GetUnityWindowHandle();
            if (hWnd == IntPtr.Zero)
            {
                return;
            }

            // TIMERNOFG keeps flashing until the window comes to the foreground, so the count does
            // not limit it. For example, with flashCaptionToo false the flags are 2 | 12 = 14.
            var flags = (flashCaptionToo ? FLASHW_ALL : FLASHW_TRAY) | FLASHW_TIMERNOFG;
            // cbSize must be the marshalled struct size or the call is rejected. The count is
            // clamped to at least 1, so zero or a negative value still asks for one flash. A
            // timeout of 0 uses the default cursor blink rate.
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
                hwnd = hWnd,
                dwFlags = flags,
                uCount = (uint)Mathf.Max(1, flashes),
                dwTimeout = 0
            };

            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Arrête le clignotement (optionnel, quand tous les timers sont à zéro).
        /// </summary>
        public static void Stop()
        {
            if (!IsWindowsRuntime)
            {
                return;
            }

            var hWnd = GetUnityWindowHandle();
            if (hWnd == IntPtr.Zero)
            {
                return;
            }

            // STOP with a count of 0 ends any flashing started by Flash, including the loop that
            // runs until the window has focus.
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
                hwnd = hWnd,
                dwFlags = FLASHW_STOP,
                uCount = 0,
                dwTimeout = 0
            };

            FlashWindowEx(ref info);
        }

        /// <summary>
        /// Unity ne propose pas directement le HWND principal via l'API publique Application.
        /// On tente d'abord MainWindowHandle du process courant, puis GetActiveWindow, puis FindWindow.
        /// </summary>
        private static IntPtr GetUnityWindowHandle()
        {
            // Each source is tried in turn and the first non-zero handle wins. If all of them give
            // zero, callers return without flashing.
            var hWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            if (hWnd != IntPtr.Zero)
            {
                return hWnd;
            }

            hWnd = GetActiveWindow();
            if (hWnd != IntPtr.Zero)
            {
                return hWnd;
            }

            // Fallback : classe de fenêtre Unity standard
            hWnd = FindWindow("UnityWndClass", Application.productName);
            if (hWnd == IntPtr.Zero)
            {
                // Without a title, this matches any window of the Unity class, not only this
                // process's window.
                hWnd = FindWindow("UnityWndClass", null);
            }

            return hWnd;
        }

        private static bool IsWindowsRuntime =>
            Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer;
    }
}
