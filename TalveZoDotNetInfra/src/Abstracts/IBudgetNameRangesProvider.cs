/*
 * Declares how budget named-range names are formed from a report id, optionally with a row id,
 * column id or user-cell offset. It also declares a test of whether a name belongs to a given
 * report id.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IBudgetNameRangesProvider
    {
        string GetBudgetNameRange(int reportId);
        string GetBudgetRowNameRange(int reportId, string rowId);
        string GetBudgetColumnNameRange(int reportId, string columnId);
        /// <summary>
        /// The offset model may be omitted, since it defaults to null.
        /// </summary>
        string GetBudgetUserCellNameRange(int reportId,
            ReportOffsetAddressModel offsetModel = null);

        bool IsBudgetNameRange(string name, int reportId);
    }
}
