/*
 * Adapts a raw window handle to IWin32Window so it can serve where WinForms expects an owner
 * window.
 */
using System;
using System.Windows.Forms;

namespace Talvezo.DotNet.WinUtils.WinForms
{
    public class WindowWrapper : IWin32Window
    {
        private readonly IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
