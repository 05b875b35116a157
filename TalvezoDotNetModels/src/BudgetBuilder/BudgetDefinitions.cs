/*
 * Name fragments for budget ranges and the budget sheet; the row, column and user-cell pieces
 * equal the ones in ReportDefinitions.
 */
namespace Talvezo.DotNet.Models.BudgetBuilder
{
    public static class BudgetDefinitions
    {
        public const string BudgetIdNameRangePrefix = "dr_budget_";

        public const string BudgetSheetName = "budget_builder";

        public const string BudgetRowNameRange = "_row_";

        public const string BudgetColumnNameRange = "_column_";

        public const string BudgetUserCellSuffixName = "_user_cell";
    }
}
