/*
 * Report performance record that splits time into the API call and the commands run after it.
 * SetTotal replaces the measured TotalTime with the sum of these two parts, and the aggregate
 * merges duplicate report ids.
 */
using System;
using Newtonsoft.Json;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Performance
{
    public class ReportPerformanceSummary : PerformanceSummaryWithApiBase
    {
        private DateTime _commandsStartTime = DateTime.MinValue;

        [Newtonsoft.Json.JsonProperty(Order = 3)]
        public int? NumOfCommands { get; set; }
        /// <summary>
        /// Overridden only to give TotalTime serialization order 5 instead of the base order 6.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Order = 5)]
        public override double? TotalTime { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 6)]
        public double? TotalCommandsTimeAfterApi { get; set; }

        internal override void Update(PerformanceSummaryBase other)
        {
            base.Update(other);
            if (other is ReportPerformanceSummary rps)
            {
                if (rps.NumOfCommands != null)
                {
                    NumOfCommands = rps.NumOfCommands;
                }
                if (rps.TotalCommandsTimeAfterApi != null)
                {
                    TotalCommandsTimeAfterApi = rps.TotalCommandsTimeAfterApi;
                }
            }
        }

        public void StartCommandsPerformance()
        {
            _commandsStartTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Needs StartCommandsPerformance first; the result is rounded seconds since that call.
        /// </summary>
        public void StopCommandsPerformance()
        {
            TotalCommandsTimeAfterApi = DateUtils.GetTotalTimeUtc(_commandsStartTime).TotalSeconds.Round(2);
        }

        internal override void SetTotal()
        {
            base.SetTotal();
            // Replaces the value measured by Stop. A null part counts as zero. Example: API 2.3
            // plus commands 0.45 gives 2.75.
            TotalTime = ((ApiTime ?? 0) + (TotalCommandsTimeAfterApi ?? 0)).Round(2);
        }
    }

    public class ReportPerformanceSummaryAggregate : PerformanceSummaryWithIdsAggregateBase<ReportPerformanceSummary>
    {
    }
}
