using System;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    /// <summary>
    /// Contains the performance measurement metadata for a DrillDown process.
    /// This data structure collects and reports performance metrics for DrillDown operations,
    /// including information about the report being drilled into and timing data.
    /// </summary>
    public class DrillDownPerformanceSummary : PerformanceSummaryBase
    {
        /// <summary>
        /// MinValue until StartDrawPerformance runs.
        /// </summary>
        private DateTime _drawStartTime = DateTime.MinValue;

        /// <summary>
        /// Gets or sets the timestamp when the report was started in standard date-time format.
        /// </summary>
        public string ReportStartDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the specific DrillDown action being performed.
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// Gets or sets the total time in seconds of the entire operation, excluding any time where the user action is waiting
        /// from the beginning of the operation to its end.
        /// </summary>
        /// <value>A double representing the duration in seconds that the operation took to complete.</value>
        [JsonProperty(Order = 5)]
        public virtual double? TotalTimeWithoutUserAction { get; set; }

        /// <summary>
        /// Gets the aggregated performance data for data-collection process.
        /// </summary>
        [JsonProperty(Order = 11)]
        public DrillDownCollectingDataPerformance CollectingDataPerformance { get; set; } = new();

        /// <summary>
        /// Gets the aggregated performance data for the DrillDown API calls.
        /// </summary>
        [JsonProperty(Order = 12)]
        public DrillDownApiPerformanceAggregate ApiPerformance { get; set; } = new();

        /// <summary>
        /// Gets or sets the time it took after the API to draw the results to the UI
        /// </summary>
        [JsonProperty(Order = 13)]
        public double DrawTimeAfterApi { get; set; }

        /// <summary>
        /// Call after the API returns and before drawing begins.
        /// </summary>
        public void StartDrawPerformance()
        {
            _drawStartTime = DateTime.UtcNow;
        }

        public void StopDrawPerformance()
        {
            DrawTimeAfterApi = DateUtils.GetTotalTimeUtc(_drawStartTime).TotalSeconds.Round(2);
        }

        /// <summary>
        /// Sums its parts instead of using the elapsed time since Start, so every part must be
        /// stopped first.
        /// </summary>
        public override void Stop()
        {
            // Example: 3.75 collecting + 1.0 API + 0.2 drawing gives 4.95.
            TotalTime = (CollectingDataPerformance.TotalTime.GetValueOrDefault() +
                        ApiPerformance.TotalTime.GetValueOrDefault() +
                        DrawTimeAfterApi).Round(2);

            // Same sum but with the collecting time minus the user wait: 0.75 + 1.0 + 0.2 gives
            // 1.95.
            TotalTimeWithoutUserAction = (CollectingDataPerformance.TotalTimeWithoutUserAction.GetValueOrDefault() +
                        ApiPerformance.TotalTime.GetValueOrDefault() +
                        DrawTimeAfterApi).Round(2);
        }

        /// <summary>
        /// Starts the performance timer for the DrillDown process and records the report start date.
        /// </summary>
        public override void Start()
        {
            // The base sets _startTime, which must happen before it is formatted.
            base.Start();
            ReportStartDate = _startTime.ToStandardDateTime();
        }
    }
}
