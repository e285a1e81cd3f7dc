using UnityEngine;

#if UNITY_STANDALONE_WIN
using System;
using System.Runtime.InteropServices;
#endif

namespace Tools {

public static class WindowTitleTool
{
    public static void SetTitle(string title)
    {
#if UNITY_STANDALONE_WIN
        IntPtr windowHandle = GetActiveWindow();
        if (windowHandle == IntPtr.Zero) return;
        SetWindowText(windowHandle, title);
#endif
    }

#if UNITY_STANDALONE_WIN
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SetWindowText(IntPtr hWnd, string lpString);
#endif
}

}
