/*
 * Extension methods that start or shut down a System.Timers.Timer while absorbing every exception,
 * so they do nothing on null and never throw. Each step has its own try block, so a failing step
 * does not stop the ones after it.
 */
using System.Timers;

namespace Talvezo.DotNet.Utils
{
    public static class SystemTimer
    {
        public static void SafeRestart(this Timer timer)
        {
            try
            {
                if (timer == null)
                {
                    return;
                }

                try
                {
                    // Setting Enabled and calling Start both start the timer; trying both means
                    // one still runs if the other throws.
                    timer.Enabled = true;
#pragma warning disable S108 // Nested blocks of code should not be left empty
                }
                catch
                {
                }

                try
                {
                    timer.Start();
                }
                catch
                {
                }

#pragma warning restore S108 // Nested blocks of code should not be left empty
            }
            catch
            {
                // Avoid crashes
            }
        }

        public static void SafeClose(this Timer timer)
        {
            try
            {
                if (timer == null)
                {
                    return;
                }

                try
                {
                    // Stopping comes before disposing; once disposed, a later SafeRestart fails
                    // quietly inside its catch blocks.
                    timer.Enabled = false;
#pragma warning disable S108 // Nested blocks of code should not be left empty
                }
                catch
                {
                }

                try
                {
                    timer.Stop();
                }
                catch
                {
                }

                try
                {
                    timer.Dispose();
                }
                catch
                {
                }
#pragma warning restore S108 // Nested blocks of code should not be left empty
            }
            catch
            {
                // Avoid crashes
            }
        }
    }
}
