/*
 * Runs work later or repeatedly. DoWithDelay schedules one callback on a thread-pool timer and
 * returns at once. DoWithRetry and DoWithRetryAsync call a method up to tryCount times until it
 * reports success; callbacks may stop early, choose the wait before the next try and receive the
 * final try count. An exception from an attempt is caught, logged only by the async form, and
 * counts as a failed try.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils.Logging;

namespace Talvezo.DotNet.Utils
{
    public static class Retry
    {
        public delegate void OnFinishedCallback(int numOfTries);

        public delegate bool RetryCallback(int attemptNumber);

        public delegate TimeSpan SleepPeriodCallback(int attemptNumber);


        public delegate bool DelayCallback(object param);

        public static bool DoWithDelay(DelayCallback callback, object param, TimeSpan timeSpan)
        {
            // Declared before assignment so the lambda can dispose its own timer; a period of -1
            // makes it fire once, and the due time is truncated to whole milliseconds, e.g. 1.5 s
            // gives 1500.
            Timer timer = null;
            timer = new Timer(obj =>
            {
                try
                {
                    callback(param);
                }
                finally
                {
                    timer?.Dispose();
                }
            }, null, (int)timeSpan.TotalMilliseconds, -1);

            // Returns true at once, whatever the callback later does.
            return true;
        }


        /// <summary>
        /// Attempt numbers start at 0. After a false result, retryCallback can end the loop;
        /// otherwise the thread sleeps for sleepPeriod or sleepPeriodCallback's value, even after
        /// the last try. E.g. tryCount 3 with every call false makes three calls, three sleeps and
        /// onFinished(3). An exception skips the sleep, and a tryCount of zero or less makes no
        /// call and returns false.
        /// </summary>
        public static bool DoWithRetry(Func<bool> callMethod, TimeSpan sleepPeriod, int tryCount = 1,
            RetryCallback retryCallback = null, SleepPeriodCallback sleepPeriodCallback = null,
            OnFinishedCallback onFinishedCallback = null)
        {
            var success = false;
            var i = 0;

            while (i < tryCount)
            {
                try
                {
                    success = callMethod();

                    if (success)
                    {
                        break;
                    }
                    else
                    {
                        if (retryCallback != null)
                        {
                            if (!retryCallback(i))
                            {
                                break;
                            }
                        }

                        var curSleepPeriod = sleepPeriod;

                        if (sleepPeriodCallback != null)
                        {
                            curSleepPeriod = sleepPeriodCallback(i);
                        }

                        Thread.Sleep(curSleepPeriod);
                    }
                }
                catch
                {
#pragma warning disable S108 // Nested blocks of code should not be left empty
                    // ignored
#pragma warning restore S108 // Nested blocks of code should not be left empty
                }
                finally
                {
                    // Incrementing in finally counts every exit, so success on attempt 1 leaves i
                    // at 2 for onFinishedCallback.
                    ++i;
                }
            }

            onFinishedCallback?.Invoke(i);

            return success;
        }

        /// <summary>
        /// Unlike DoWithRetry, this checks the token before each attempt, chooses the wait before
        /// calling, waits only between attempts, and returns nothing.
        /// </summary>
        public static async Task DoWithRetryAsync(
            Func<Task<bool>> callMethod, 
            TimeSpan sleepPeriod, 
            CancellationToken cancellationToken,
            int tryCount = 1,
            RetryCallback retryCallback = null, 
            SleepPeriodCallback sleepPeriodCallback = null,
            OnFinishedCallback onFinishedCallback = null,
            Func<TimeSpan, Task> delayAsync = null)
        {
            // The default Task.Delay overload takes no token, so a wait in progress is not cut
            // short by cancellation.
            var delay = delayAsync ?? Task.Delay;
            var i = 0;
            
            var stop = false;

            while (i < tryCount && !stop)
            {
                TimeSpan curSleepPeriod = sleepPeriod;
                
                var success = false;
                
                try
                {
                    if (CtsHelpers.IsDisposedOrCancelled(cancellationToken))
                    {
                        stop = true;
                        // The break still runs finally, so the count given to onFinishedCallback
                        // includes this attempt that was never called.
                        break;
                    }
                    
                    if (sleepPeriodCallback != null)
                    {
                        curSleepPeriod = sleepPeriodCallback(i);
                    }
                    
                    success = await callMethod();

                    // if success they stop, if not and retry callback said stop, we also stop
                    if (success || (retryCallback != null && !retryCallback(i)))
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionUtils.LogExceptionWarn(ex, "DoWithRetryAsync", null, true);
                    // After an exception, retries continue unless the token is now cancelled or
                    // disposed.
                    stop = CtsHelpers.IsDisposedOrCancelled(cancellationToken);
                }
                finally
                {
                    ++i;
                }
                
                // Waits only when another attempt follows, e.g. tryCount 3 always failing waits
                // after the first and second tries but not the third.
                if (!success && !stop && i < tryCount)
                {
                    await delay(curSleepPeriod);
                }
            }

            onFinishedCallback?.Invoke(i);
        }
    }
}
