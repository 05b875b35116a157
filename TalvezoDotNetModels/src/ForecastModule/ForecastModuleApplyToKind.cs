namespace Talvezo.DotNet.Models.ForecastModule
{
    public static class ForecastModuleApplyToKind
    {
        /// <summary>
        /// Values are matched as exact text and are lower case.
        /// </summary>
        public const string Actuals = "actuals";        // <<<<<<<<<<<<<<  WARNING:   MUST BE SAME VALUE IN T-SQL DB CODE
        public const string All = "all";      // <<<<<<<<<<<<<<  WARNING:   MUST BE SAME VALUE IN T-SQL DB CODE
        public const string NewActualsMonths = "new_actuals_months";      // <<<<<<<<<<<<<<  WARNING:   MUST BE SAME VALUE IN T-SQL DB CODE
    }
}
