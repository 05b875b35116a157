using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Performance
{
    /// <summary>
    /// Counts results sent and received per client key.
    /// </summary>
    public class FunctionClientKeyPerformanceSummary
    {
        public string ClientKey { get; set; }

        /// <summary>
        /// Total number of results sent to the API for calculation
        /// i.e. model functions + native functions + model lookups
        /// </summary>
        public long NumOfCalculatedResultsSent { get; set; }

        /// <summary>
        /// The number of results received from the API
        /// </summary>
        public long NumOfCalculatedResultsReceived { get; set; }

        /// <summary>
        /// The percentage of data actually used, compared to the amount of data received from the server. Calculated according to the criteria:
        /// 100, functions referenced in the report. Invalid entities, were entered in a number - beyond the range of the formulas
        /// in the report and the API didn't find them. In this case, e.g. valid results out of 1000 results received, were 500,
        /// so the percentage will be 50. The remaining 50 are redundancies
        /// </summary>
        public double UsedDataPercentage
        {
            // Sent times 100 over received, e.g. 500 and 1000 give 50; zero received gives 0, and
            // the value can exceed 100.
            get
            {
                // Avoid division by zero
                return this.NumOfCalculatedResultsReceived != 0
                    ? (this.NumOfCalculatedResultsSent * 100.0 / this.NumOfCalculatedResultsReceived).Round(2)
                    : 0;
            }
        }

        public RequestPerformanceSummary RequestSummary { get; set; }
    }
}
