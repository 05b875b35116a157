/*
 * Aggregates per-cell drill-down timings, adding nothing to the aggregate base.
 */
namespace AddinInterfaces.Models.Performance
{
    public class DrillDownCollectingDataPerCellPerformanceAggregate : PerformanceSummaryAggregateBase<DrillDownCollectingDataPerCellPerformance>
    {
    }
}
