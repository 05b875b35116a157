/*
 * Adds the API time and try count to a performance record. Its Stop treats the measured Start/Stop
 * window as the API call, and Update copies only non-null API fields.
 */
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace AddinInterfaces.Models.Performance
{
    public abstract class PerformanceSummaryWithApiBase : PerformanceSummaryBase
    {
        [Newtonsoft.Json.JsonProperty(Order = 8)]
        public virtual double? ApiTime { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 9)]
        public int? NumOfApiTries { get; set; }

        internal override void Update(PerformanceSummaryBase other)
        {
            base.Update(other);
            if (other is PerformanceSummaryWithApiBase pswa)
            {
                if (pswa.NumOfApiTries != null)
                {
                    NumOfApiTries = pswa.NumOfApiTries;
                }
                if (pswa.ApiTime != null)
                {
                    ApiTime = pswa.ApiTime;
                }
            }
        }

        /// <summary>
        /// The measured window is copied into ApiTime; subclass SetTotal may later replace
        /// TotalTime with a combined figure while ApiTime keeps this value.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            ApiTime = TotalTime;
        }
    }
}
