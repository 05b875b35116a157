using AddinInterfaces.Models.Budgets;
using AddinInterfaces.Models.Reports;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Utils;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces.Budgets
{
    /// <summary>
    /// Server calls for budgets.
    /// </summary>
    public interface IBudgetsApi
    {
        /// <summary>
        /// Post report metadata and refresh request to server and get a list of commands
        /// </summary>
        /// <param name="context"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<(ReportAndCommands, MultiParamResultHttp result)> GetBudgetsCommands(ICallContext context, BudgetCommandsRequest request, AnalyticsData analytics);

        /// <summary>
        /// Clone a budget for a different global filter selection.
        /// </summary>
        /// <param name="context">Call context.</param>
        /// <param name="request">Clone request containing the new row/column filters.</param>
        /// <param name="reportId">The report ID (same as widget ID) to clone.</param>
        /// <param name="analytics">Analytics data.</param>
        /// <returns>Clone response containing the new report ID.</returns>
        Task<(ReportCloneResponse, MultiParamResultHttp result)> CloneBudget(ICallContext context, ReportCloneRequest request, int reportId, AnalyticsData analytics);
    }
}
