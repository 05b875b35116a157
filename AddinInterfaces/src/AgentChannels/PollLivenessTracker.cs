using System;
using System.Threading;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Side-channel poll diagnostic. Counts posted poll ticks and completed workbook
    /// scans, so the periodic log line can distinguish "listener dead" (scansCompleted
    /// stuck) from "not being called" (scansCompleted still advancing). Log throttling
    /// is a compare-exchange on the last emission stamp.
    /// </summary>
    public sealed class PollLivenessTracker
    {
        private readonly long _intervalMs;
        private long _ticksPosted;
        private long _scansCompleted;
        private long _lastScanCompletedUtcTicks;
        private long _lastLogUtcTicks;
        private int _lastWorkbookCount;

        public PollLivenessTracker(long intervalMs)
        {
            _intervalMs = intervalMs;
        }

        public void OnTickPosted()
        {
            Interlocked.Increment(ref _ticksPosted);
        }

        public void OnScanCompleted(DateTime nowUtc, int workbookCount)
        {
            Interlocked.Increment(ref _scansCompleted);
            Interlocked.Exchange(ref _lastScanCompletedUtcTicks, nowUtc.Ticks);
            Volatile.Write(ref _lastWorkbookCount, workbookCount);
        }

        /// <summary>
        /// Returns the liveness line when at least the configured interval has elapsed since
        /// the previous emission, else null. Atomic: a lost CAS means another thread emitted
        /// this window.
        /// </summary>
        public string TryBuildLog(DateTime nowUtc, int inFlight, int claimedRows)
        {
            long last = Interlocked.Read(ref _lastLogUtcTicks);
            // A stamp of zero means no line has been logged yet, so the first call always logs; a
            // clock that goes backwards gives a negative age and suppresses logging.
            if (last != 0 && (((nowUtc.Ticks - last) / TimeSpan.TicksPerMillisecond) < _intervalMs))
            {
                return null;
            }

            // Only the thread whose compare-exchange replaces the value it read may log, so at
            // most one line is written per interval.
            if (Interlocked.CompareExchange(ref _lastLogUtcTicks, nowUtc.Ticks, last) != last)
            {
                return null;
            }

            long ticks = Interlocked.Read(ref _ticksPosted);
            long scans = Interlocked.Read(ref _scansCompleted);
            long lastScan = Interlocked.Read(ref _lastScanCompletedUtcTicks);
            // The counters are read separately, so the line is a near snapshot; -1 means no scan
            // has completed yet.
            long ageMs = lastScan == 0 ? -1 : (nowUtc.Ticks - lastScan) / TimeSpan.TicksPerMillisecond;
            // Backlog is posted ticks that have not been matched by a completed scan; a growing
            // value means ticks are queued but scans are not finishing.
            long gap = ticks - scans;

            return $"AGENT-LIVENESS listener alive ticksPosted={ticks} scansCompleted={scans} " +
                   $"backlog={gap} lastScanAgeMs={ageMs} workbooks={Volatile.Read(ref _lastWorkbookCount)} " +
                   $"inFlight={inFlight} claimedRows={claimedRows}";
        }
    }
}
