/*
 * Holds a total refresh time together with the number of function calls it covered.
 */
namespace AddinInterfaces.Models.Performance
{
    public class FunctionCalculatePerformanceSummary
    {
        public double TotalRefreshTime { get; set; }

        public int NumOfFunctionCalls { get; set; }
    }
}
