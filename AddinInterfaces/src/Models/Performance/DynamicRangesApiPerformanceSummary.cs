/*
 * Records a batched dynamic-ranges API call by the ids sent and their count. ApiTime is kept out
 * of JSON output.
 */
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public class DynamicRangesApiPerformanceSummary : PerformanceSummaryWithApiBase
    {
        [JsonProperty(Order = 7)]
        public string IdsSent { get; set; }

        [JsonProperty(Order = 8)]
        public int NumOfIdsSent { get; set; }

        [JsonIgnore]
        public override double? ApiTime { get; set; }
    }
}
