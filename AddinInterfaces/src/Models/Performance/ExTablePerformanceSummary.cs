/*
 * Times an external table refresh as the API time plus the redraw that follows, along with row and
 * column counts and a request summary. StartRedrawPerformance and StopRedrawPerformance bracket
 * the redraw. SetTotal adds the two times, and Update merges only the values that another summary
 * actually carries.
 */
using System;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public class ExTablePerformanceSummary : PerformanceSummaryWithApiBase
    {
        private DateTime _redrawStartTime = DateTime.MinValue;

        [JsonProperty(Order = 3)]
        public int? NumOfRows { get; set; }

        [JsonProperty(Order = 4)]
        public int? NumOfColumns { get; set; }

        [JsonProperty(Order = 11)]
        public double? RedrawTimeAfterApi { get; set; }
        
        [JsonProperty(Order = 12)]
        public RequestPerformanceSummary RequestSummary { get; set; }

        internal override void Update(PerformanceSummaryBase other)
        {
            base.Update(other);

            if (other is ExTablePerformanceSummary exTableDownload)
            {
                // A null request summary or unset counts in the other summary leave the current
                // values in place.
                if (exTableDownload.RequestSummary != null)
                {
                    RequestSummary = exTableDownload.RequestSummary;
                }

                if (exTableDownload.RedrawTimeAfterApi.HasValue)
                {
                    RedrawTimeAfterApi = exTableDownload.RedrawTimeAfterApi;
                }
                
                if (exTableDownload.NumOfColumns.HasValue)
                {
                    NumOfColumns = exTableDownload.NumOfColumns;
                }
                
                if (exTableDownload.NumOfRows.HasValue)
                {
                    NumOfRows = exTableDownload.NumOfRows;
                }
            }
        }

        public void StartRedrawPerformance()
        {
            _redrawStartTime = DateTime.UtcNow;
        }

        public void StopRedrawPerformance()
        {
            RedrawTimeAfterApi = DateUtils.GetTotalTimeUtc(_redrawStartTime).TotalSeconds.Round(2);
            // Resetting the stamp to MinValue means the next measurement needs a fresh Start.
            _redrawStartTime = DateTime.MinValue;
        }

        /// <summary>
        /// The addition is done on nullables, so if either ApiTime or RedrawTimeAfterApi is null,
        /// TotalTime becomes null rather than a partial sum. For example, 1.5 and 0.25 give 1.75.
        /// This override does not call base.SetTotal.
        /// </summary>
        internal override void SetTotal()
        {
            // Set the total time to be the sum of api time and redraw time
            this.TotalTime = (this.ApiTime + this.RedrawTimeAfterApi)?.Round(2);
        }
    }
}
