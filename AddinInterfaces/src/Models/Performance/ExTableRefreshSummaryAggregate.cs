/*
 * Aggregates external table refresh summaries, adding nothing to the id-based aggregate base.
 */
namespace AddinInterfaces.Models.Performance
{
    public class ExTableRefreshSummaryAggregate : PerformanceSummaryWithIdsAggregateBase<ExTablePerformanceSummary>
    {
    }
}
