using Talvezo.DotNet.Utils;
using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved gate for the "scan in progress" Excel indication. The
    /// flag is resolved by <see cref="Refresh"/> and cached as a static bool,
    /// so <see cref="IsScanInProgressIndicationEnabled"/> does no flag lookup.
    /// Default OFF when the predicate is unwired.
    /// </summary>
    public static class ScanIndicationFeatureFlags
    {
        /// <summary>Flag key gating the in-progress indication.</summary>
        public const string ScanInProgressIndicationFlag = "addin__scan_in_progress_indication";

        /// <summary>
        /// While this is null, Refresh resolves to OFF.
        /// </summary>
        private static volatile Func<string, bool> _hasFlag;

        /// <summary>
        /// The cache behind IsScanInProgressIndicationEnabled. Only Refresh sets it ON.
        /// </summary>
        private static volatile bool _enabled;

        /// <summary>
        /// Wires the flag predicate.
        /// </summary>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            _hasFlag = hasFlagPredicate;
            // A new predicate starts OFF until Refresh runs.
            _enabled = false;
        }

        /// <summary>
        /// Re-resolve the flag from the predicate and cache the result; the
        /// result backs every subsequent <see cref="IsScanInProgressIndicationEnabled"/> read.
        /// </summary>
        public static bool Refresh()
        {
            var predicate = _hasFlag;
            // A throwing predicate propagates and leaves the previous cached value in place.
            bool on = predicate != null && predicate(ScanInProgressIndicationFlag);
            // There is no generation check, so a Refresh racing with Invalidate or Reset can write
            // its value after them.
            _enabled = on;
            return on;
        }

        /// <summary>True when the indication path should run.</summary>
        public static bool IsScanInProgressIndicationEnabled => _enabled;

        /// <summary>Set the cached value back to OFF without re-resolving.</summary>
        public static void Invalidate() => _enabled = false;

        /// <summary>Reset to the unwired, OFF state.</summary>
        public static void Reset()
        {
            _hasFlag = null;
            _enabled = false;
        }
    }
}
