namespace AddinInterfaces.Models.Performance;

/// <summary>
/// Dynamic range summaries by id plus the shared GetSchemas and dynamic-range API summaries.
/// </summary>
public class DynamicRangePerformanceSummaryAggregate : PerformanceSummaryWithIdsAggregateBase<DynamicRangePerformanceSummary>
{
    /// <summary>
    /// GetSchemas API performance summary.
    /// </summary>
    public DynamicRangeGetSchemasApiPerformanceSummary GetSchemasApi { get; set; }

    /// <summary>
    /// DynamicRangeApi performance summary.
    /// </summary>
    public DynamicRangeApiSummary DynamicApiSummary { get; set; }
}
