using System;
using System.Diagnostics;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags that gate local Excel functions. The
    /// resolved value is cached for about one second. When the host hasn't
    /// wired the predicate the flag resolves to OFF.
    /// </summary>
    public static class MetricFeatureFlags
    {
        /// <summary>Flag key gating ExcelFunctions execution.</summary>
        public const string ExcelFunctionsFlag = "metrics__excel_functions";

        /// <summary>
        /// Stays null until Initialize runs, and while null the flag reads OFF.
        /// </summary>
        private static volatile Func<string, bool> _hasFlag;
        /// <summary>
        /// A Stopwatch timestamp of the last lookup. 0 means nothing has been resolved yet.
        /// </summary>
        private static long _resolvedAt;
        /// <summary>
        /// The cached value is reused while it is less than one second old.
        /// </summary>
        private static bool _resolved;

        /// <summary>
        /// Wires the host's flag lookup into the client. Call once
        /// at addin startup.
        /// </summary>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            _hasFlag = hasFlagPredicate;
            // Clearing the timestamp makes the next read ask the new predicate instead of reusing
            // the old value.
            _resolvedAt = 0;
        }

        /// <summary>
        /// True when ExcelFunctions should be computed.
        /// </summary>
        public static bool IsExcelFunctionsEnabled
        {
            get
            {
                Func<string, bool> hasFlag = _hasFlag;
                // With no predicate the result is OFF and nothing is cached.
                if (hasFlag == null) return false;

                long now = Stopwatch.GetTimestamp();
                long frequency = Stopwatch.Frequency;
                // Stopwatch.Frequency is the number of ticks per second, so the cache lasts one
                // second. For example, with a frequency of 10,000,000, a gap of 9,999,999 ticks
                // still returns the cached value.
                if (_resolvedAt != 0 && now - _resolvedAt < frequency)
                    return _resolved;

                // Concurrent reads can each call the predicate, and the fields are not updated
                // together. A throwing predicate propagates and leaves the cache unchanged.
                _resolved = hasFlag(ExcelFunctionsFlag);
                _resolvedAt = Stopwatch.GetTimestamp();
                return _resolved;
            }
        }
    }
}
