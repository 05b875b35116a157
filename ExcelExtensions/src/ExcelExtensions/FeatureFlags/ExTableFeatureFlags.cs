using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the ExTable pipeline.
    /// Parallel to <see cref="DrillDownFeatureFlags"/>.
    /// </summary>
    public static class ExTableFeatureFlags
    {
        /// <summary>
        /// Flag key for falling back to the legacy stamp path when the new one fails.
        /// </summary>
        public const string LegacyStampNewImplFallbackFlag = "ex_tables__com_legacy_stamp_newimpl_fallback";

        /// <summary>
        /// While this is null the flag reads OFF.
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

        /// <summary>True when the legacy stamp fallback is enabled. Default OFF.</summary>
        public static bool IsLegacyStampNewImplFallbackEnabled => _hasFlag?.Invoke(LegacyStampNewImplFallbackFlag) ?? false;
    }
}
