using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the DrillDown pipeline. The
    /// host calls <see cref="Initialize"/> at addin startup with a flag lookup
    /// predicate; consumers gate behaviour with a static <c>Is*Enabled</c> property.
    /// </summary>
    public static class DrillDownFeatureFlags
    {
        /// <summary>
        /// Flag key for suppressing the recalculation on drill-through draw.
        /// </summary>
        public const string SuppressRecalcOnDrawFlag = "drilldown__suppress_recalc_on_draw";

        /// <summary>
        /// Flag key for the precedent text walk. Default OFF.
        /// </summary>
        public const string PrecedentTextWalkFlag = "drilldown__precedent_text_walk";

        /// <summary>
        /// While this is null every flag in the class reads OFF.
        /// </summary>
        private static volatile Func<string, bool> _hasFlag;

        /// <summary>
        /// Wires the host's flag lookup into the client. Call once at addin startup.
        /// </summary>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            // A later call replaces the predicate, and the next read uses the new one.
            _hasFlag = hasFlagPredicate;
        }

        /// <summary>
        /// True when the recalculation on draw should be suppressed. Default OFF.
        /// </summary>
        public static bool IsSuppressRecalcOnDrawEnabled => _hasFlag?.Invoke(SuppressRecalcOnDrawFlag) ?? false;

        /// <summary>
        /// True when the precedent text walk is enabled. Default OFF.
        /// </summary>
        public static bool IsPrecedentTextWalkEnabled => _hasFlag?.Invoke(PrecedentTextWalkFlag) ?? false;
    }
}
