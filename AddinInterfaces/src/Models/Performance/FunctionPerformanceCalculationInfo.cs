/*
 * Performance data for one widget-calculation pass: the function-summary aggregate, which API
 * phase it belongs to, and whether to stop measuring after a forced function call.
 */
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public class FunctionPerformanceCalculateInfo : WidgetsPerformanceInfo
    {
        public FunctionPerformanceSummaryAggregate Entities { get; set; }
        public bool IsPriorApi { get; set; }
        public bool StopPerformanceAfterForceFunctionCall { get; set; } = false;
    }

    public abstract class WidgetsPerformanceInfo
    {
    }
}
