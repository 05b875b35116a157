namespace Talvezo.DotNet.Models.ForecastModule
{
    public static class ForecastModuleDefinitions
    {
        /// <summary>
        /// Number of month ranges in a forecast module.
        /// </summary>
        public const int ForecastModuleMonthsCount = 12;

        /// <summary>
        /// Captures two numbers joined by "+" and any trailing text; for "3+9 v2" the groups are
        /// "3", "9" and " v2".
        /// </summary>
        public const string ForecastCycleRegexPattern = @"(\d+)\+(\d+)(.*)";

        // Range Names Patterns:
        public const string ForecastModuleParamNameRangeFormatPrefix = "fm_{0}_param";
        public const string ForecastModuleMonthNameRangeFormatPrefix = "fm_{0}_month";      // <<<<<<<<<<<<<<   MUST BE SAME AS "ForecastModuleMonthNameRangeFormat" IN T-SQL DB CODE
        /// <summary>
        /// Example: forecast 5 and month 2 give "fm_5_month_2".
        /// </summary>
        public const string ForecastModuleMonthNameRangeFormat = "fm_{0}_month_{1}";      // <<<<<<<<<<<<<<   MUST BE SAME AS "ForecastModuleMonthNameRangeFormat" IN T-SQL DB CODE
        /// <summary>
        /// Example: forecast 5, month 2, param 1 give "fm_5_month_2_param_1_row".
        /// </summary>
        public const string ForecastModuleParamRowNameRangeFormat = "fm_{0}_month_{1}_param_{2}_row";      // <<<<<<<<<<<<<<   MUST BE SAME AS "ForecastModuleMonthParamNameRangeFormat" IN T-SQL DB CODE
        public const string ForecastModuleParamColumnNameRangeFormat = "fm_{0}_param_{1}_col";      // <<<<<<<<<<<<<<   MUST BE SAME AS "ForecastModuleParamColumnNameRangeFormat" IN T-SQL DB CODE
        public const string ForecastModuleFormulaNameRange = "fm_{0}_formula";      // <<<<<<<<<<<<<<   MUST BE SAME AS "ForecastModuleFormulaNameRange" IN T-SQL DB CODE

        public const string PlanningModuleFormulaRangeFormat = "pm_{0}_formula_range";

        public const string ForecastModuleEnabledFf = "forecast_cycle_management";

        /// <summary>
        /// Spaces are replaced with this in range names.
        /// </summary>
        public const string SpecialStringReplacingSpaceForNamedRange = "_";
    }
}
