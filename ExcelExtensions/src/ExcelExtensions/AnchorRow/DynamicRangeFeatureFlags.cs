using System;

namespace ExcelExtensions.AnchorRow
{
    /// <summary>
    /// Central home for dynamic-range feature flag lookups; exposes the named flag constant for the XLL.
    /// </summary>
    public static class DynamicRangeFeatureFlags
    {
        public const string AnchorRowFlag = "dynamic_range__anchor_row";

        /// <summary>
        /// Volatile so other threads see a replaced predicate.
        /// </summary>
        private static volatile Func<string, bool> _hasFlag;

        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            _hasFlag = hasFlagPredicate;
        }

        /// <summary>
        /// False until Initialize supplies a predicate; passing null turns the flag off again.
        /// </summary>
        public static bool IsAnchorRowEnabled => _hasFlag?.Invoke(AnchorRowFlag) ?? false;
    }
}
