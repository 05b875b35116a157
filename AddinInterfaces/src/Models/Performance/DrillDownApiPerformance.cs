/*
 * Records one drill-down API call by its action name and request summary. The inherited ApiTime is
 * kept out of JSON output.
 */
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public class DrillDownApiPerformance : PerformanceSummaryWithApiBase
    {

        [JsonIgnore]
        public override double? ApiTime { get; set; }

        [JsonProperty(Order = 3)]
        public string ApiAction { get; set; } = string.Empty;

        [JsonProperty(Order = 11)]
        public RequestPerformanceSummary RequestSummary { get; set; }
    }
}
