using System;
using System.Threading;

namespace Talvezo.DotNet.Utils
{
    public static class CtsHelpers
    {

        /// <summary>
        /// Returns true when cancelled or when the token's source is disposed. Any exception also
        /// counts as disposed.
        /// </summary>
        public static bool IsDisposedOrCancelled(this CancellationToken cts)
        {
            try
            {
                var h = cts.WaitHandle;
                if (h == null)
                {
                    return true; //should throw a System.ObjectDisposedException
                }
                else
                {
                    return cts.IsCancellationRequested; //IsCancellationRequested can be invoked even if disposed 
                }

            }
            catch
            {
                //ignore cts disposed issues
            }
            return true;
        }

        public static void SafeCancelAndDispose(this CancellationTokenSource cts)
        {
            try
            {
                // A null source is a no-op.
                if (cts == null) return;
                cts.Cancel();
            }
            catch
            {
                //ignore cts disposed issues
            }

            // Dispose runs even when Cancel threw, for example because the source was already
            // disposed.
            try
            {
                cts.Dispose();
            }
            catch
            {
                //ignore cts disposed issues
            }
        }
    }
}
