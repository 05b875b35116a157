/*
 * Name fragments for report ranges and the report sheet, plus a placeholder formula and a feature
 * flag name.
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public static class ReportDefinitions
    {
        public const string ReportIdNameRangePrefix = "dr_report_";

        public const string ReportSheetName = "report_builder";

        public const string ReportRowNameRange = "_row_";

        public const string ReportColumnNameRange = "_column_";

        public const string ReportUserCellSuffixName = "_user_cell";


        /// <summary>
        /// The doubled quotes in this verbatim literal make the text ="", a formula that yields an
        /// empty string.
        /// </summary>
        public const string MockArrayFormula = @"=""""";

        //Feature flag of lock area
        public const string LockAreaFeatureFlag = "enable_lock_area_for_reports_and_budgets";
    }
}
