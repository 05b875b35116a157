/*
 * Times one dynamic range refresh in four phases: redraw after the API, zero suppression,
 * list-data fill and formula-data fill. Each phase has a Start method that stamps a private UTC
 * time and a Stop method that stores the elapsed seconds, rounded to two places. SetTotal makes
 * TotalTime the API time plus the redraw time only, so the other phase times are reported but not
 * added. Update merges the row and column counts and the row-deletion count from another summary.
 */
using System;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    /// <summary>
    /// Contains the performance measurement metadata for a DynamicRange process.
    /// This data structure collects and reports performance metrics for the refreshing operations,
    /// including information about the range being refreshed and timing data.
    /// </summary>
    public class DynamicRangePerformanceSummary : PerformanceSummaryWithApiBase
    {
        private DateTime _redrawStartTime = DateTime.MinValue;
        /// <summary>
        /// Stamped by StartSuppressZerosPerformance and read by StopSuppressZerosPerformance as the
        /// start of the zero-suppression phase.
        /// </summary>
        private DateTime _suppressZerosEndTime = DateTime.MinValue;
        private DateTime _fillListDataStartTime = DateTime.MinValue;
        private DateTime _fillFormulasDataStartTime = DateTime.MinValue;

        [JsonProperty(Order = 3)]
        public int? NumOfRows { get; set; }

        [JsonProperty(Order = 4)]
        public int? NumOfColumns { get; set; }
        
        /// <summary>
        /// Overridden here so that TotalTime serialises at order 5, next to the row and column
        /// counts.
        /// </summary>
        [JsonProperty(Order = 5)]
        public override double? TotalTime { get; set; }

        [JsonProperty(Order = 6)]
        public double? RedrawTimeAfterApi { get; set; }

        [JsonProperty(Order = 7)]
        public double? SuppressingZerosTime { get; set; }

        [JsonProperty(Order = 8)]
        public int? ZeroSuppressionNumOfRowsToDelete { get; set; }

        [JsonProperty(Order = 9)]
        public double? FillListDataTime { get; set; }
        
        [JsonProperty(Order = 10)]
        public double? FillFormulasDataTime { get; set; }

        internal override void Update(PerformanceSummaryBase other)
        {
            base.Update(other);

            // The row and column counts are taken only when the other summary has them, so a
            // partial update keeps the values already held.
            if (other is DynamicRangePerformanceSummary dynamicRange)
            {
                if (dynamicRange.NumOfRows.HasValue)
                {
                    NumOfRows = dynamicRange.NumOfRows;
                }
                
                if (dynamicRange.NumOfColumns.HasValue)
                {
                    NumOfColumns = dynamicRange.NumOfColumns;
                }
                
                // Unlike the counts, this is copied even when null, so an update without a
                // row-deletion count clears the one held here.
                ZeroSuppressionNumOfRowsToDelete = dynamicRange.ZeroSuppressionNumOfRowsToDelete;
            }
        }

        public void StartRedrawPerformance()
        {
            _redrawStartTime = DateTime.UtcNow;
        }

        public void StopRedrawPerformance()
        {
            // Each Stop overwrites its phase time, so repeated Start/Stop pairs keep only the last
            // measurement.
            RedrawTimeAfterApi = DateUtils.GetTotalTimeUtc(_redrawStartTime).TotalSeconds.Round(2);
        }

        public void StartSuppressZerosPerformance()
        {
            _suppressZerosEndTime = DateTime.UtcNow;
        }

        public void StopSuppressZerosPerformance()
        {
            SuppressingZerosTime = DateUtils.GetTotalTimeUtc(_suppressZerosEndTime).TotalSeconds.Round(2);
        }

        public void StartFillListData()
        {
            _fillListDataStartTime = DateTime.UtcNow;
        }

        public void StopFillListData()
        {
            FillListDataTime = DateUtils.GetTotalTimeUtc(_fillListDataStartTime).TotalSeconds.Round(2);
        }

        public void StartFillFormulasData()
        {
            _fillFormulasDataStartTime = DateTime.UtcNow;
        }

        public void StopFillFormulasData()
        {
            FillFormulasDataTime = DateUtils.GetTotalTimeUtc(_fillFormulasDataStartTime).TotalSeconds.Round(2);
        }

        internal override void SetTotal()
        {
            base.SetTotal();
            // Example: an ApiTime of 2.3 and a RedrawTimeAfterApi of 0.456 give a TotalTime of
            // 2.76. A missing part counts as zero, and any total set by base.SetTotal is
            // overwritten.
            TotalTime = (ApiTime.GetValueOrDefault() + RedrawTimeAfterApi.GetValueOrDefault()).Round(2);
        }
    }
}
