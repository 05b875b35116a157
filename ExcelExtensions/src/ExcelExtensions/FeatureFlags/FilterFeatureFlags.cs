using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the Filters pipeline. The host
    /// pushes a predicate at addin startup and consumers read static booleans.
    /// Default OFF.
    /// </summary>
    public static class FilterFeatureFlags
    {
        /// <summary>
        /// Flag key for carrying the date display field format in date filters.
        /// </summary>
        public const string DateDisplayFieldFormatFlag = "addin_filters__date_display_field_format";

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

        /// <summary>True when Date-type Filters carry the display field format. Default OFF.</summary>
        public static bool IsDateDisplayFieldFormatEnabled => _hasFlag?.Invoke(DateDisplayFieldFormatFlag) ?? false;
    }
}
