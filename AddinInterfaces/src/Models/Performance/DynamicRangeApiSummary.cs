using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance;

/// <summary>
/// API summary for dynamic ranges, with the call count and total API time.
/// </summary>
public class DynamicRangeApiSummary : PerformanceSummaryWithApiBase
{
    /// <summary>
    /// Gets or sets the number of API calls for this dynamic range.
    /// </summary>
    [JsonProperty(Order = 7)]
    public int NumberOfCalls { get; set; }

    /// <summary>
    /// Gets or sets the total API time of this dynamic range.
    /// </summary>
    [JsonProperty]
    public double? TotalApiTime { get; set; }
}
