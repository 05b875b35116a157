/*
 * Start clears both the id map and the item list. Stop finalises each mapped item, ranks the items
 * by descending total time, and sums their totals into TotalTime, rounded to two places.
 */
using System.Linq;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Performance
{
    public class CalculationModeSwitchPerformanceAggregate : PerformanceSummaryWithIdsAggregateBase<CalculationModeSwitchPerformance>
    {
        public override void Start()
        {
            this._idToItemsMap.Clear();
            this.Items.Clear();
        }

        public override void Stop()
        {
            foreach (var item in this._idToItemsMap.Values)
            {
                item.SetTotal();
            }

            // Items is rebuilt from the map alone, so anything that was only in Items before Stop
            // is dropped.
            this.Items = this._idToItemsMap.Values.OrderByDescending(i => i.TotalTime).ToList();
            this.Count = this.Items.Count;
            TotalTime = this.Items.Sum(x => x.TotalTime).ToDoubleOrZero().Round(2);
        }
    }
}
