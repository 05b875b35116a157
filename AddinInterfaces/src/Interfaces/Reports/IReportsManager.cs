/*
 * Declares report lifecycle operations on a workbook: refreshing all reports or one by id,
 * fetching and applying command sets, reading and writing per-report settings keyed by report id,
 * and removing, cleaning up or repairing a report's metadata. MetadataHandler exposes a metadata
 * handler typed to the Excel Workbook and Worksheet.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TalveZo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.ReportBuilder;
using Microsoft.Office.Interop.Excel;
using AddinInterfaces.Models.Reports;
using AddinInterfaces.Models.Filters;

namespace AddinInterfaces.Interfaces.Reports
{
    public interface IReportsManager
    {
        IReportMetadataHandler<Workbook, Worksheet> MetadataHandler { get; }
        /// <summary>
        /// analytics defaults to null and may be omitted; refreshWidgets has no default and must
        /// always be passed.
        /// </summary>
        Task<bool> RefreshReports(ICallContext context, bool refreshWidgets, AnalyticsData analytics = null);
        Task<bool> RefreshReport(ICallContext context, int reportId, bool refreshWidgets, AnalyticsData analytics = null);
        Task<ReportAndCommands> GetCommandsForReport(ICallContext context, ReportMetadata metadata, FilterValuesList globalFilters, AnalyticsData analytics = null);
        bool ApplyCommands(ICallContext context, List<ReportAndCommands> reportAndCommandsList);
        Dictionary<int, ReportSettingsModel> GetReportsSettings(Workbook workbook);
        bool UpdateReportsSettings(Workbook workbook, Dictionary<int, ReportSettingsModel> reportSettings);
        void RemoveReport(Workbook workbook, int reportId);
        void HandleSheetDeletion(ICallContext context, string sheetName);
        bool TryCleanupUnusedReport(Workbook workbook, int reportId);
        void RepairReportMetadataRows(Workbook workbook, ReportMetadata metadata);
    }
}
