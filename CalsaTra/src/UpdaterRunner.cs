/*
 * Runs an update loop: the constructor runs one tick at once, and each tick reinitialises the app
 * context, calls the updater's Tick, then rearms a one-shot timer unless Stop was called. Stop
 * sets the flag, halts the timer and stops the updater, logging any failure.
 */
using WELRAREX;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Date;
using System;
using System.Windows.Forms;
using SyncInterfaces.Interfaces;
using WELRAREX.CommandsLogic;
using SyncInterfaces;
using SyncInterfaces.Models;
using UpdaterBL;

namespace CalsaTra
{
    public class UpdaterRunner : ApplicationContext
    {
        private readonly UpdaterLogic _updater;
        private readonly System.Timers.Timer _tickTimer = new System.Timers.Timer();
        /// <summary>
        /// Volatile because Stop and timer-thread ticks touch it from different threads.
        /// </summary>
        private volatile bool _stopped;

        public UpdaterRunner(IAppContext cntx, IAppContext sqlSyncContext)
        {
            AppContext = cntx;
            _updater = new UpdaterLogic {AppContext = AppContext, SyncSQLAppContext = sqlSyncContext};

            _tickTimer.Interval = DateUtils.MillisecondsInMinute;
            _tickTimer.Enabled = false;
            // One-shot, so ticks never overlap; the next is armed only after the current one
            // finishes.
            _tickTimer.AutoReset = false;
            _tickTimer.Elapsed += (t, ar) => Tick();
            // Runs synchronously in the constructor, before the message loop starts.
            Tick();

        }

        public void Stop()
        {
            _stopped = true;
            _tickTimer.Stop();
            try
            {
               _updater?.Stop();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("Update Runner Stop", null, true);
            }
        }

        private IAppContext AppContext { get; set; }

        private void Tick()
        {
            try
            {
                _tickTimer.Enabled = false;
                LogHelper.Debug("Tick");
                AppContext.Init((ConfigSettings) null);
                _updater.Tick();
            }
            catch (Exception e)
            {
                // Swallowed so the finally block still rearms the timer.
                e.LogExceptionError("Error in tick", null, true);
            }
            finally
            {
                if (!_stopped)
                {
                    _tickTimer.Enabled = true;
                    _tickTimer.Start();
                }
                LogHelper.Debug("Tick done");
            }
        }
    }
}
