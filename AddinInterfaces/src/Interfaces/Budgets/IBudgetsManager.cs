using AddinInterfaces.Models.Budgets;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Reports;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.ReportBuilder;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces.Budgets
{
    /// <summary>
    /// Refreshes budget reports from widget metadata and applies the server's commands to the
    /// workbook.
    /// </summary>
    public interface IBudgetsManager
    {
        /// <summary>
        /// Reads and writes budget metadata in the workbook.
        /// </summary>
        IBudgetMetadataHandler<Workbook, Worksheet> MetadataHandler { get; }

        /// <summary>
        /// Refresh all budgets based on widget metadata
        /// </summary>
        /// <param name="context"></param>
        /// <param name="refreshWidgets">Whether refresh widgets after refreshing budget. In some cases, widget data is refreshed manually so it's not needed here.</param>
        /// <returns></returns>
        Task<bool> RefreshBudgets(ICallContext context, bool refreshWidgets, AnalyticsData analytics = null);

        /// <summary>
        /// Refresh a single budget based on widget metadata
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reportId">The report to refresh</param>
        /// <param name="refreshWidgets">Whether refresh widgets after refreshing budget. In some cases, widget data is refreshed manually so it's not needed here.</param>
        /// <returns></returns>
        Task<bool> RefreshBudget(ICallContext context, int reportId, bool refreshWidgets, AnalyticsData analytics = null);

        /// <summary>
        /// Remove budget report defined in widget metadata
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="reportId"></param>
        void RemoveBudget(Workbook workbook, int reportId);
        
        /// <summary>
        /// Get commands for the report. The metadata (ReportObjects) is filled with the latest data.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="metadata">Report definition</param>
        /// <param name="globalFilters">Report commands won't refresh widgets, so filters are passed explicitly.</param>
        /// <returns>An array of commands</returns>
        Task<ReportAndCommands> GetCommandsForBudget(ICallContext context, ReportMetadata metadata, FilterValuesList globalFilters, AnalyticsData analytics = null);

        /// <summary>
        /// Assume the budget metadata is up to date already. 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reports">Commands from the server.</param>
        /// <returns></returns>
        bool ApplyCommands(ICallContext context, List<ReportAndCommands> reports);

        /// <summary>
        /// Generate the budget period for the server request.
        /// </summary>
        /// <returns></returns>
        BudgetPeriodModel GetBudgetPeriod(ICallContext context);

        /// <summary>
        /// Tells whether budgets can be used in this call context.
        /// </summary>
        bool IsBudgetAvailable(ICallContext context);

        /// <summary>
        /// Check if the required filters for the budget are available.
        /// If the auto-calculate is off, we still fetch data from the server to get unsaved state.
        /// Will show a warning message if the required filters are not available.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Whether the refresh request can still proceed</returns>
        bool CheckAndHandleFiltersAvailability(ICallContext context);

        /// <summary>
        /// Budget settings keyed by report id.
        /// </summary>
        Dictionary<int, ReportSettingsModel> GetBudgetsSettings(Workbook workbook);

        bool UpdateBudgetsSettings(Workbook workbook, Dictionary<int, ReportSettingsModel> reportSettings);

        void HandleSheetDeletion(ICallContext context, string sheetName);
    }
}
