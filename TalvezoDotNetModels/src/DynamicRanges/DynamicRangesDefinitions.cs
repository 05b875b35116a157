/*
 * String constants for dynamic ranges: feature flag names, a connect key, and the cell text "No
 * data available".
 */
namespace Talvezo.DotNet.Models.DynamicRanges
{
    public static class DynamicRangesDefinitions
    {
        public const string ClearDataFeatureFlag = "dynamic_range_clear_data";
        public const string SuppressZerosFeatureFlag = "dynamic_range_suppress_zeros";
        public const string NoDataAvailableCellValue = "No data available";
        public const string EnabledInConnect = "enable_connect_dynamic_ranges";
    }
}
