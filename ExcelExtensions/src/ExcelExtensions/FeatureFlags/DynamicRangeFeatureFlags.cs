using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the dynamic-range pipeline.
    /// The host calls <see cref="Initialize"/> at addin startup with a flag
    /// lookup predicate; consumers gate behaviour with a static
    /// <c>Is*Enabled</c> property. All dynamic-range flags default OFF.
    /// </summary>
    public static class DynamicRangeFeatureFlags
    {
        /// <summary>
        /// These three keys have no doc comments of their own; each one is read by the matching
        /// Is*Enabled property below.
        /// </summary>
        public const string AnchorRowFlag = "dynamic_range__anchor_row";
        public const string NullAsBlankFlag = "dynamic_range__null_as_blank";
        public const string StackedBandFixFlag = "dynamic_range__stacked_band_fix";

        /// <summary>
        /// Flag key for restoring the legacy fill redraw.
        /// </summary>
        public const string RedrawLegacyFillFlag = "dynamic_range__redraw_legacy_fill";

        /// <summary>
        /// Flag key for batching the zero-suppression row deletes.
        /// </summary>
        public const string BatchedZeroSuppressionDeleteFlag = "dynamic_range__batched_zero_suppression_delete";

        /// <summary>
        /// Flag key for keeping the anchor row during zero-suppression.
        /// </summary>
        public const string ZeroSuppressionKeepsAnchorFlag = "dynamic_range__zero_suppression_keeps_anchor";

        /// <summary>
        /// Flag key for unhiding the band rows before zero-suppression.
        /// </summary>
        public const string UnhideBandRowsBeforeSuppressFlag = "dynamic_range__unhide_band_rows_before_suppress";

        /// <summary>
        /// Flag key for keeping the table's rows when a fetch fails.
        /// </summary>
        public const string KeepRowsOnFetchFailureFlag = "dynamic_range__keep_rows_on_fetch_failure";

        /// <summary>
        /// While this is null every dynamic-range flag reads OFF.
        /// </summary>
        private static volatile Func<string, bool> _hasFlag;

        /// <summary>
        /// Wires the host's flag lookup into the client. Call once at addin startup.
        /// </summary>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            // Replacing the predicate takes effect on the next read; nothing is cached.
            _hasFlag = hasFlagPredicate;
        }

        /// <summary>
        /// True when the AnchorRow guarantee is enabled. Default OFF.
        /// </summary>
        public static bool IsAnchorRowEnabled => _hasFlag?.Invoke(AnchorRowFlag) ?? false;

        /// <summary>
        /// True when NULL values render as blank. Default OFF.
        /// </summary>
        public static bool IsNullAsBlankEnabled => _hasFlag?.Invoke(NullAsBlankFlag) ?? false;

        /// <summary>
        /// True when the stacked band fix is enabled. Default OFF.
        /// </summary>
        public static bool IsStackedBandFixEnabled => _hasFlag?.Invoke(StackedBandFixFlag) ?? false;

        /// <summary>
        /// True when the legacy fill redraw is restored. Default OFF.
        /// </summary>
        public static bool IsRedrawLegacyFillEnabled => _hasFlag?.Invoke(RedrawLegacyFillFlag) ?? false;

        /// <summary>
        /// True when zero-suppression deletes rows in a batch. Default OFF.
        /// </summary>
        public static bool IsBatchedZeroSuppressionDeleteEnabled => _hasFlag?.Invoke(BatchedZeroSuppressionDeleteFlag) ?? false;

        /// <summary>
        /// True when zero-suppression keeps the anchor row. Default OFF.
        /// </summary>
        public static bool IsZeroSuppressionKeepsAnchorEnabled =>
            _hasFlag?.Invoke(ZeroSuppressionKeepsAnchorFlag) ?? false;

        /// <summary>
        /// True when band rows are unhidden before zero-suppression. Default OFF.
        /// </summary>
        public static bool IsUnhideBandRowsBeforeSuppressEnabled =>
            _hasFlag?.Invoke(UnhideBandRowsBeforeSuppressFlag) ?? false;

        /// <summary>
        /// True when a failed fetch keeps the table's rows. Default OFF.
        /// </summary>
        public static bool IsKeepRowsOnFetchFailureEnabled =>
            _hasFlag?.Invoke(KeepRowsOnFetchFailureFlag) ?? false;
    }
}
