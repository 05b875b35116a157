/*
 * Aggregates budget report summaries, adding nothing to the inherited id-based aggregate base.
 */
namespace AddinInterfaces.Models.Performance
{
    public class BudgetPerformanceSummaryAggregate : PerformanceSummaryWithIdsAggregateBase<BudgetPerformanceSummary>
    {
    }
}
