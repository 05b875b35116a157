/*
 * Holds feature-flag name constants for metrics, such as the key for Excel functions.
 */
namespace Talvezo.DotNet.Infra.Constants
{
    public static class MetricsFeatureFlags
    {
        public const string ExcelFunctions = "metrics__excel_functions";
    }
}
