using System;
using System.Runtime.InteropServices;

namespace Talvezo.DotNet.WinUtils.Win32
{
    /// <summary>
    /// The user32 window calls the service uses to end its console mode. Windows only: elsewhere
    /// the call throws DllNotFoundException.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
    }
}
