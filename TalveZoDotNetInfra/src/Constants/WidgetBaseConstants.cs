/*
 * Collects the named-range names and name templates that widgets share. These cover tags for
 * dates, forecasts and plan versions, user and refresh markers, scenario and plan-cycle ranges,
 * and format strings for control names.
 */
namespace Talvezo.DotNet.Infra.Constants
{
    public class WidgetBaseConstants
    {
        /// <summary>
        /// string.Format fills {0} to name the range holding one selector's value.
        /// </summary>
        public const string DR_SELECTOR_VALUE_NAMED_RANGE_FORMAT = "DR_SELECTOR_VALUE_{0}";
        public const string DATE_TAG_NAMED_RANGE = "DR_TAG_DATE";
        public const string DR_FY_START = "DR_FY_START";
        public const string DR_DATE_TIME_FORMAT = "DR_DATE_TIME_FORMAT";
        public const string FORECAST_TAG_NAMED_RANGE = "DR_TAG_FORECAST";
        public const string FORECAST_PREV_TAG_NAMED_RANGE = "DR_TAG_PREV_FORECAST";
        public const string DR_TAG_PLAN_VERSION = "DR_TAG_PLAN_VERSION";
        public const string DR_TAG_PREV_PLAN_VERSION = "DR_TAG_PREV_PLAN_VERSION";
        public const string DATE_TAG_NAMED_RANGE_EOMONTH = "DR_TAG_DATE_EOMONTH";
        public const string DATE_TAG_NAMED_RANGE_MONTH = "DR_TAG_DATE_MONTH";
        public const string DATE_TAG_NAMED_RANGE_SOMONTH = "DR_TAG_DATE_SOMONTH";
        public const string DATE_TAG_NAMED_RANGE_YEAR = "DR_TAG_DATE_YEAR";
        public const string USERNAME_NAMED_RANGE = "DR_USER_NAME";
        public const string DR_DATE_PICKER = "DR_DATE_PICKER";
        public const string DR_REFERENCE_DATE = "DR_REFERENCE_DATE";
        /// <summary>
        /// Lower case like CONTROL_NAMED_RANGE_TEMPLATE, unlike most names here.
        /// </summary>
        public const string DR_CONTROL_DATE_PICKER = "dr_control_date_picker";
        public const string DR_LAST_REFRESH_ALL = "DR_LAST_REFRESH_ALL";
        public const string DR_FILEBOX_NAME = "DR_FILEBOX_NAME";
        public const string DR_COLLECTION_PROCESS = "DR_COLLECTION_PROCESS";
        public const string DISABLE_SUBMIT_NAMED_RANGE = "DR_DISABLE_SUBMIT";
        public const string CONTROL_NAMED_RANGE_TEMPLATE = "dr_control_";
        /// <summary>
        /// WidgetTicks fills {0} with a key and {1} with the current Unix time in milliseconds. For
        /// key abc this gives widget_abc_tt_ followed by that number.
        /// </summary>
        public const string NEW_CONTROL_NAMED_RANGE_TEMPLATE = "widget_{0}_tt_{1}";
        public const string NEW_CONTROL_METRIC_NAMED_RANGE_TEMPLATE = "widget_metric_{0}_tt_{1}";
        /// <summary>
        /// This is the same text that FunctionConstants escapes into its placeholder regex, so a
        /// change here must be made there too.
        /// </summary>
        public const string CHOOSE_FROM_EXCEL_PLACEHOLDER = "[Choose from Excel]";

        // Scenario System Names
        public const string ScenarioNamedRange = "DR_Scenario";
        public const string BudgetCycleNamedRange = "DR_Budget_Cycle";
        /// <summary>
        /// Print_Area is Excel's built-in name for a sheet's print range, not a DR_ name.
        /// </summary>
        public const string PRINT_AREA_NAMED_RANGE = "Print_Area";

        // Plan cycle
        public const string PlanCycleNamedRange = "DR_PLAN_CYCLE";
        public const string PrevPlanCycleNamedRange = "DR_PREV_PLAN_CYCLE";
        public const string PlanningScenarioNamedRange = "DR_PLANNING_SCENARIO";
        public const string ScenarioCycleNamedRange = "DR_SCENARIO_CYCLE";
        public const string PrevScenarioCycleNamedRange = "DR_PREV_SCENARIO_CYCLE";

        /// <summary>
        /// A display title, not a range name.
        /// </summary>
        public const string ReferenceDateTitle = "Reference Date";
    }
}
