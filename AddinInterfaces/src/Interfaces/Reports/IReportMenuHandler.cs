/*
 * Declares asynchronous adding and removing of a report described by ReportExternalInfo, each
 * returning bool.
 */
using AddinInterfaces.Models.Reports;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces.Reports
{
    public interface IReportMenuHandler
    {
        Task<bool> TryAddReport(ICallContext context, ReportExternalInfo info);
        Task<bool> TryRemoveReport(ICallContext context, ReportExternalInfo info);
    }
}
