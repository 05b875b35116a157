/*
 * Times data collection for one cell, tagged with its address, its widget key and whether it is
 * available for drill-down.
 */
namespace AddinInterfaces.Models.Performance
{
    public class DrillDownCollectingDataPerCellPerformance : PerformanceSummaryBase
    {
 
        public string CellAddress { get; set; }
        public string WidgetKey { get; set; }
        public bool AvailableForDrillDown { get; set; }
    }
}
