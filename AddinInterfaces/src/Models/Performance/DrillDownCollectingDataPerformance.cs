/*
 * Splits drill-down data collection into three timed parts: the time before the user is prompted,
 * the time spent waiting for the user, and the per-cell aggregate. Stop sums all three into
 * TotalTime. It also computes TotalTimeWithoutUserAction, which leaves out the waiting time.
 */
using System;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public class DrillDownCollectingDataPerformance : PerformanceSummaryBase
    {
        private DateTime _userActionStartTime = DateTime.MinValue;
        
        [JsonProperty(Order = 5)]
        public virtual double? TotalTimeWithoutUserAction { get; set; }

        [JsonProperty(Order = 11)]
        public double TimeBeforeCollectingDataFromCells { get; set; }
        
        [JsonProperty(Order = 12)]
        public double TimeWaitingForUserAction { get; set; }
        
        [JsonProperty(Order = 13)]
        public DrillDownCollectingDataPerCellPerformanceAggregate CellsDrillDownPerformance { get; set; } = 
            new DrillDownCollectingDataPerCellPerformanceAggregate();


        public void StartWaitingForUserAction()
        {
            // Measures from the inherited _startTime, so the base Start must run first. This call
            // both closes the pre-prompt phase and opens the waiting phase.
            this.TimeBeforeCollectingDataFromCells = DateUtils.GetTotalTimeUtc(_startTime).TotalSeconds.Round(2);
            this._userActionStartTime = DateTime.UtcNow;
        }

        public void StopWaitingForUserAction()
        {
            this.TimeWaitingForUserAction = DateUtils.GetTotalTimeUtc(this._userActionStartTime).TotalSeconds.Round(2);
        }
        
        // total is a sum of sub timers
        public override void Stop()
        {
            // Example: 0.5 s before collecting, 3 s waiting and 1.2 s across cells give a
            // TotalTime of 4.7 and a TotalTimeWithoutUserAction of 1.7.
            this.TotalTime = (this.TimeBeforeCollectingDataFromCells + this.TimeWaitingForUserAction + this.CellsDrillDownPerformance.TotalTime).GetValueOrDefault().Round(2);
            this.TotalTimeWithoutUserAction = (this.TimeBeforeCollectingDataFromCells + this.CellsDrillDownPerformance.TotalTime.GetValueOrDefault()).Round(2);
        }
    }
}
