using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Gate for the scan-progress analytics event. Defaults OFF; an
    /// unconfigured client, or one whose flag read fails, stays OFF.
    /// </summary>
    public static class ScanProgressAnalyticsFeatureFlags
    {
        /// <summary>
        /// The key read by Refresh. IsEnabled only returns the value Refresh cached.
        /// </summary>
        public const string ScanProgressAnalyticsFlag = "mixpanel__com_scan_progress";

        private static readonly object _gate = new object();
        private static volatile Func<string, bool> _hasFlag;
        private static volatile bool _enabled;
        /// <summary>
        /// Increased by Initialize, Invalidate and Reset, so a Refresh already in flight does not
        /// publish its result.
        /// </summary>
        private static int _generation;
        /// <summary>
        /// Whether the last published read failed. It is used to log only when a read changes
        /// between failing and succeeding.
        /// </summary>
        private static bool _failing;

        /// <summary>
        /// Wires the flag predicate.
        /// </summary>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            lock (_gate)
            {
                _generation++;
                _hasFlag = hasFlagPredicate;
                _enabled = false;
                // Clearing the failure state means the first failure after a new wiring logs a
                // warning again.
                _failing = false;
            }
        }

        /// <summary>
        /// Re-resolve the flag and cache the result; <see cref="IsEnabled"/> is
        /// then a plain read. A read that throws resolves to OFF.
        /// </summary>
        public static bool Refresh()
        {
            int generation;
            // The generation is taken before the predicate runs outside the lock, and is checked
            // again before publishing.
            lock (_gate) { generation = _generation; }

            var predicate = _hasFlag;
            bool on = false;
            bool failed = false;
            Exception lastFailure = null;
            try
            {
                // A failure here leaves on false, so a throwing read resolves to OFF.
                on = predicate != null && predicate(ScanProgressAnalyticsFlag);
            }
            catch (Exception ex)
            {
                failed = true;
                lastFailure = ex;
            }

            bool? recovered = null;
            lock (_gate)
            {
                // A superseded read returns false and does not change the cached state.
                if (generation != _generation)
                {
                    // Initialize / Invalidate / Reset ran while this read was in
                    // flight, so the stale read is not published.
                    return false;
                }
                _enabled = on;
                // Only the transition between failing and succeeding reads is logged.
                if (failed != _failing)
                {
                    _failing = failed;
                    // true marks a new failure and false marks a recovery. It stays null when the
                    // state did not change.
                    recovered = failed;
                }
            }

            // Logging happens outside the lock. lastFailure is not null here because recovered is
            // true only when the read failed.
            if (recovered == true)
            {
                LogHelper.Warn($"{nameof(ScanProgressAnalyticsFeatureFlags)}.{nameof(Refresh)} failed ({lastFailure.GetType().Name})");
            }
            else if (recovered == false)
            {
                LogHelper.Info($"{nameof(ScanProgressAnalyticsFeatureFlags)}.{nameof(Refresh)} recovered");
            }
            else if (failed)
            {
                // Repeated failures are logged only at debug level, so a flag read that keeps
                // failing does not flood the log.
                LogHelper.Debug($"{nameof(ScanProgressAnalyticsFeatureFlags)}.{nameof(Refresh)} still failing ({lastFailure.GetType().Name})");
            }
            return on;
        }

        /// <summary>
        /// True when the scan-progress analytics event is enabled.
        /// </summary>
        public static bool IsEnabled => _enabled;

        /// <summary>
        /// Drop the cached flag so the next <see cref="Refresh"/> re-resolves.
        /// </summary>
        public static void Invalidate()
        {
            // The next failing Refresh after this logs a warning again.
            lock (_gate) { _generation++; _enabled = false; _failing = false; }
        }

        /// <summary>Reset to the unwired, OFF state.</summary>
        public static void Reset()
        {
            // Returns to the unwired, OFF state and cancels any Refresh in flight.
            lock (_gate) { _generation++; _hasFlag = null; _enabled = false; _failing = false; }
        }
    }
}
