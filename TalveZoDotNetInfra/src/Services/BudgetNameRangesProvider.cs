/*
 * Builds and recognises budget named-range names, all derived from the base "dr_budget_{id}",
 * which exists only for positive ids; the row, column and user-cell variants append to that base.
 */
#region

using System;
using TalveZo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.ReportBuilder;

#endregion

namespace TalveZo.Dotnet.Infra.Services
{
    public class BudgetNameRangesProvider : IBudgetNameRangesProvider
    {
        public string GetBudgetNameRange(int budgetId)
        {
            return budgetId > 0 ? $"dr_budget_{budgetId}" : null;
        }

        public string GetBudgetRowNameRange(int budgetId, string rowId)
        {
            var budgetNameRange = GetBudgetNameRange(budgetId);
            return !string.IsNullOrEmpty(budgetNameRange) && !string.IsNullOrEmpty(rowId)
                ? $"{budgetNameRange}_row_{rowId}"
                : rowId;
        }

        public string GetBudgetColumnNameRange(int budgetId, string columnId)
        {
            var budgetNameRange = GetBudgetNameRange(budgetId);
            return !string.IsNullOrEmpty(budgetNameRange) && !string.IsNullOrEmpty(columnId)
                ? $"{budgetNameRange}_column_{columnId}"
                : columnId;
        }

        public string GetBudgetUserCellNameRange(int budgetId, ReportOffsetAddressModel offsetModel = null)
        {
            var budgetNameRange = GetBudgetNameRange(budgetId);
            var suffix = offsetModel != null ? $"_{offsetModel.RowOffset}_{offsetModel.ColumnOffset}" : string.Empty;
            return !string.IsNullOrEmpty(budgetNameRange) ? $"{budgetNameRange}_user_cell{suffix}" : null;
        }

        public bool IsBudgetNameRange(string name, int budgetId)
        {
            return name.Contains($"dr_budget_{budgetId}_") || name.EndsWith($"dr_budget_{budgetId}");
        }
    }
}
