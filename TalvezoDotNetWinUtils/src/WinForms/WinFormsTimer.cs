/*
 * Extension methods that disable, stop, dispose or toggle a WinForms Timer while swallowing every
 * exception, and do nothing for a null timer.
 */
using System.Windows.Forms;

namespace Talvezo.DotNet.WinUtils.WinForms
{
    public static class WinFormsTimer
    {
        public static void SafeClose(this Timer timer)
        {
            try
            {
                if (timer == null)
                {
                    return;
                }

                // Each step has its own try, so a failure while disabling or stopping still lets
                // Dispose run.
                try
                {
                    timer.Enabled = false;

                }
                catch { }

                try
                {
                    timer.Stop();
                }
                catch { }

                try
                {
                    timer.Dispose();
                }
                catch { }
            }
            catch { }
        }


        public static void SafeEnable(this Timer timer, bool enable)
        {
            try
            {
                if (timer == null)
                {
                    return;
                }

                timer.Enabled = enable;
            }
            catch { }
        }
    }
}
