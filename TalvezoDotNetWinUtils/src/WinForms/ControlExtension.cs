/*
 * Runs an action on a control's UI thread. The action is marshalled through BeginInvoke when
 * called from another thread or when forced, run inline otherwise, and skipped when either
 * argument is null.
 */
using System;
using System.Windows.Forms;

namespace Talvezo.DotNet.WinUtils.WinForms
{
    public static class ControlExtension
    {
        public static void SafeBeginInvoke(this Control control, Action action, bool forceBeginInvoke)
        {
            if (control == null || action == null)
            {
                return;
            }

            if (control.InvokeRequired | forceBeginInvoke)
            {
                if (!control.IsHandleCreated)
                {
                    // Reading Handle creates it, since BeginInvoke needs a window handle to post
                    // to.
                    IntPtr handle = control.Handle;
                }

                control.BeginInvoke(action);
            }
            else
            {
                action.Invoke();
            }
        }
    }
}
