/*
 * Declares two server calls for reports, fetching report commands and cloning a report. Each
 * returns a value tuple that pairs the typed response with a MultiParamResultHttp, so one await
 * yields both.
 */
using AddinInterfaces.Models.Reports;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Utils;
using System.Threading.Tasks;
using Talvezo.DotNet.ServerModels;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models;
namespace AddinInterfaces.Interfaces.Reports
{
    public interface IReportsApi
    {
        Task<(ReportAndCommands reportAndCommands, MultiParamResultHttp multiParamResult)> GetReportCommands(ICallContext context, ReportsCommandsRequest request,
            AnalyticsData analytics);
        Task<(ReportCloneResponse reportCloneResponse, MultiParamResultHttp multiParamResult)> CloneReport(ICallContext context, ReportCloneRequest request, int reportId,
            AnalyticsData analytics);
    }
}
