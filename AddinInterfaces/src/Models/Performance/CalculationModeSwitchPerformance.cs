/*
 * Times the two calculation-mode switches separately. Each Start method stamps a private UTC start
 * time, and the matching Stop method stores the elapsed seconds, rounded to two places, in its own
 * nullable total. Stop and SetTotal then sum both totals into TotalTime, counting a switch that
 * was never stopped as zero. Update copies only the totals that the other instance has set.
 */
using System;
using System.Collections.Generic;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public class CalculationModeSwitchPerformance : PerformanceSummaryBase
    {
        /// <summary>
        /// Holds DateTime.MinValue until the matching Start call. The Start call must come before
        /// its Stop so that elapsed time is measured from a real stamp.
        /// </summary>
        private DateTime _switchToAutomaticStartTime = DateTime.MinValue;
        private DateTime _switchToManualStartTime = DateTime.MinValue;

        [JsonProperty(Order = 5)]
        public virtual double? TotalTimeSwitchToAutomatic { get; set; }

        [JsonProperty(Order = 11)]
        public virtual double? TotalTimeSwitchToManual { get; set; }

        [JsonProperty(Order = 16)]
        public virtual string CallerMethodName { get; set; }
        
        public void StartCalculationSwitchToAutomaticPerformance()
        {
            _switchToAutomaticStartTime = DateTime.UtcNow;
        }

        public void StopCalculationSwitchoAutomaticPerformance()
        {
            // Calling this again overwrites the earlier total rather than adding to it.
            TotalTimeSwitchToAutomatic = DateUtils.GetTotalTimeUtc(_switchToAutomaticStartTime).TotalSeconds.Round(2);
        }
        
        public void StartCalculationSwitchToManualPerformance()
        {
            _switchToManualStartTime = DateTime.UtcNow;
        }

        public void StopCalculationSwitchoManualPPerformance()
        {
            TotalTimeSwitchToManual = DateUtils.GetTotalTimeUtc(_switchToManualStartTime).TotalSeconds.Round(2);
        }
  
        public override void Stop()
        {
            // Example: 1.25 s to automatic and no manual switch give a TotalTime of 1.25. The sum
            // itself is not rounded again.
            TotalTime = TotalTimeSwitchToAutomatic.GetValueOrDefault() + TotalTimeSwitchToManual.GetValueOrDefault();
        }
        
        internal override void Update(PerformanceSummaryBase other)
        {
            base.Update(other);

            // Totals that the other instance left null do not erase totals already held here.
            if (other is CalculationModeSwitchPerformance calculationModeSwitchPerformance)
            {
                if (calculationModeSwitchPerformance.TotalTimeSwitchToAutomatic.HasValue)
                {
                    TotalTimeSwitchToAutomatic = calculationModeSwitchPerformance.TotalTimeSwitchToAutomatic;
                }
                
                if (calculationModeSwitchPerformance.TotalTimeSwitchToManual.HasValue)
                {
                    TotalTimeSwitchToManual = calculationModeSwitchPerformance.TotalTimeSwitchToManual;
                }
            }
        }
        
        internal override void SetTotal()
        {
            base.SetTotal();
            // Stop runs after base.SetTotal, so the summed switch times replace any TotalTime the
            // base may have set.
            Stop();
        }
    }
}
