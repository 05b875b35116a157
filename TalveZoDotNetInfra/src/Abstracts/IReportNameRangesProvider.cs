/*
 * Declares how report named-range names are formed from a report id, optionally with a row id,
 * column id or user-cell offset. It also declares a test of whether a name belongs to a report id.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IReportNameRangesProvider
    {
        string GetReportNameRange(int reportId);
        string GetReportRowNameRange(int reportId, string rowId);
        string GetReportColumnNameRange(int reportId, string columnId);
        string GetReportUserCellNameRange(int reportId, ReportOffsetAddressModel offsetModel = null);

        bool IsReportNameRange(string name, int reportId);
    }
}
