/*
 * Builds and recognises report named-range names from the base "dr_report_{id}", which is defined
 * only for positive ids. The format mirrors the budget provider, with "report" in place of
 * "budget".
 */
using TalveZo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.Dotnet.Infra.Services
{
    public class ReportNameRangesProvider : IReportNameRangesProvider
    {
        public string GetReportNameRange(int reportId)
        {
            return reportId > 0 ? $"dr_report_{reportId}" : null;
        }

        public string GetReportRowNameRange(int reportId, string rowId)
        {
            var reportNameRange = GetReportNameRange(reportId);
            return !string.IsNullOrEmpty(reportNameRange) && !string.IsNullOrEmpty(rowId)
                ? $"{reportNameRange}_row_{rowId}"
                : rowId;
        }

        public string GetReportColumnNameRange(int reportId, string columnId)
        {
            var reportNameRange = GetReportNameRange(reportId);
            return !string.IsNullOrEmpty(reportNameRange) && !string.IsNullOrEmpty(columnId)
                ? $"{reportNameRange}_column_{columnId}"
                : columnId;
        }

        public string GetReportUserCellNameRange(int reportId, ReportOffsetAddressModel offsetModel = null)
        {
            var reportNameRange = GetReportNameRange(reportId);
            var suffix = offsetModel != null ? $"_{offsetModel.RowOffset}_{offsetModel.ColumnOffset}" : string.Empty;
            return !string.IsNullOrEmpty(reportNameRange) ? $"{reportNameRange}_user_cell{suffix}" : null;
        }

        public bool IsReportNameRange(string name, int reportId)
        {
            return name.Contains($"dr_report_{reportId}_") || name.EndsWith($"dr_report_{reportId}");
        }
    }
}
