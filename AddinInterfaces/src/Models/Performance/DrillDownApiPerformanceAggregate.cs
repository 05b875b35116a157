/*
 * Collects drill-down API call records, adding nothing to the id-based aggregate base.
 */
namespace AddinInterfaces.Models.Performance
{
    public class DrillDownApiPerformanceAggregate : PerformanceSummaryWithIdsAggregateBase<DrillDownApiPerformance>
    {
    }
}
