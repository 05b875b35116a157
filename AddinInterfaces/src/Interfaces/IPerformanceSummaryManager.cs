/*
 * Declares performance tracking: starting a refresh or a drill-down returns a summary object, and
 * the latest summary can be read by call context or by file name.
 */
using AddinInterfaces.Models.Performance;

namespace AddinInterfaces.Interfaces
{
    public interface IPerformanceSummaryManager
    {
        PerformanceSummary GetLastSummary(ICallContext context);

        PerformanceSummary GetLastSummary(string fileName);


        RefreshPerformanceSummary RefreshStarted(ICallContext context);

        DrillDownPerformanceSummary DrillDownStarted(ICallContext context);
    }
}
