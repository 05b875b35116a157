/*
 * Timing and data-usage figures for one function entry, split into a calculation phase before the
 * API call and one after it. StartRecalculatePerformance opens a phase and sets the active mode,
 * TryAddCalculationCount counts calls into that phase, and StopRecalculatePerformance adds the
 * elapsed seconds and the counted calls to the phase summary and closes the mode. When several
 * records share one key, Update merges them into one, and SetTotal later derives the totals. The
 * aggregate class sums these totals over all entries once its Stop runs.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using System.Collections.Generic;

namespace AddinInterfaces.Models.Performance
{
    public class FunctionPerformanceSummary : PerformanceSummaryWithApiBase
    {
        /// <summary>
        /// Phase start times and call counters are kept apart so the before-API and after-API
        /// phases can be timed and counted on their own.
        /// </summary>
        private DateTime _recalculatePriorApiStartTime = DateTime.MinValue;
        private DateTime _recalculateAfterApiStartTime = DateTime.MinValue;
        private int _calculationCountPriorApi = 0;
        private int _calculationCountAfterApi = 0;
        /// <summary>
        /// None means no phase is open, so calls counted then are rejected.
        /// </summary>
        private PerformanceMode _performanceMode = PerformanceMode.None;

        [JsonProperty(Order = 1)]
        public string AggType { get; set; }
        [JsonProperty(Order = 17)]
        public List<FunctionClientKeyPerformanceSummary> ClientKeys { get; set; } = new List<FunctionClientKeyPerformanceSummary>();
        [JsonProperty(Order = 6)]
        public int TotalFunctionCalls { get; set; }
        [JsonProperty(Order = 11)]
        public FunctionCalculatePerformanceSummary CalculateBeforeApi { get; set; }
        [JsonProperty(Order = 12)]
        public FunctionCalculatePerformanceSummary CalculateAfterApi { get; set; }
        [JsonProperty(Order = 13)]
        public string ApiCacheKey { get; set; }
        [JsonProperty(Order = 14)]
        public int NumOfClientKeys { get; set; }
        [JsonProperty(Order = 16)]
        public double UsedDataPercentage { get; set; }
        [JsonIgnore]
        public long TotalValuesReceived { get; set; }
        [JsonIgnore]
        public long TotalValuesSent { get; set; }

        /// <summary>
        /// Opening a phase replaces that phase's summary with a new empty one, so figures already
        /// gathered for the same phase are dropped.
        /// </summary>
        public void StartRecalculatePerformance(bool isPriorApi)
        {

            _performanceMode = isPriorApi ? PerformanceMode.PriorApi : PerformanceMode.PostApi;
            if (isPriorApi)
            {
                CalculateBeforeApi = new FunctionCalculatePerformanceSummary();
                _recalculatePriorApiStartTime = DateTime.UtcNow;
            }
            else
            {
                CalculateAfterApi = new FunctionCalculatePerformanceSummary();
                _recalculateAfterApiStartTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Returns false and counts nothing when no phase is open, either before any Start or after
        /// a Stop; otherwise it increments the counter of the open phase.
        /// </summary>
        public bool TryAddCalculationCount()
        {
            switch(_performanceMode)
            {
                case PerformanceMode.PriorApi:
                    _calculationCountPriorApi++;
                    break;

                case PerformanceMode.PostApi:
                    _calculationCountAfterApi++;
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds to the phase summary rather than replacing it, so elapsed time builds up over
        /// repeated Start/Stop pairs for a phase only while that summary is kept; a new Start
        /// discards it. The mode goes back to None whichever phase is stopped.
        /// </summary>
        public void StopRecalculatePerformance(bool isPriorApi)
        {
            // The start time is picked by the isPriorApi argument, not by the current mode, so the
            // caller must pass the same flag that was given to Start.
            var totalTime = DateTime.UtcNow - (isPriorApi ? _recalculatePriorApiStartTime : _recalculateAfterApiStartTime);

            if (isPriorApi && CalculateBeforeApi != null)
            {
                CalculateBeforeApi.TotalRefreshTime = (CalculateBeforeApi.TotalRefreshTime + totalTime.TotalSeconds).Round(2);
                // The counter is reset here, so a second Stop for the same phase adds only the
                // calls counted since the previous Stop.
                CalculateBeforeApi.NumOfFunctionCalls += _calculationCountPriorApi;
                _calculationCountPriorApi = 0;
            }
            else if (!isPriorApi && CalculateAfterApi != null)
            {
                CalculateAfterApi.TotalRefreshTime = (CalculateAfterApi.TotalRefreshTime + totalTime.TotalSeconds).Round(2);
                CalculateAfterApi.NumOfFunctionCalls += _calculationCountAfterApi;
                _calculationCountAfterApi = 0;
            }

            _performanceMode = PerformanceMode.None;
        }

        /// <summary>
        /// Merges a record for the same key into this one: only non-null, non-empty or positive
        /// fields are copied, so a partial record does not wipe values already set. Phase summaries
        /// and the client key list are taken over as references, not combined.
        /// </summary>
        internal override void Update(PerformanceSummaryBase other)
        {
            base.Update(other);
            if (other is FunctionPerformanceSummary fp)
            {
                if (fp.AggType != null)
                {
                    AggType = fp.AggType;
                }
                if (fp.ApiCacheKey != null)
                {
                    ApiCacheKey = fp.ApiCacheKey;
                }
                if (fp.ClientKeys != null && fp.ClientKeys.Any())
                {
                    ClientKeys = fp.ClientKeys;
                }
                if (fp.NumOfClientKeys > 0)
                {
                    NumOfClientKeys = fp.NumOfClientKeys;
                }
                if (fp.CalculateBeforeApi != null)
                {
                    CalculateBeforeApi = fp.CalculateBeforeApi;
                }
                if (fp.CalculateAfterApi != null)
                {
                    CalculateAfterApi = fp.CalculateAfterApi;
                }
            }
        }

        internal override void SetTotal()
        {
            // ApiTime is nullable, so if it is null the whole sum is null and TotalTime stays
            // unset. Example: before 1.2, API 3.5, after 0.8 gives 5.5.
            TotalTime = ((CalculateBeforeApi?.TotalRefreshTime ?? 0) + ApiTime + (CalculateAfterApi?.TotalRefreshTime ?? 0))?.Round(2);
            TotalFunctionCalls = (CalculateBeforeApi?.NumOfFunctionCalls ?? 0) + (CalculateAfterApi?.NumOfFunctionCalls ?? 0);
            TotalValuesReceived = ClientKeys?.Sum(ck => ck.NumOfCalculatedResultsReceived) ?? 0;
            TotalValuesSent = ClientKeys?.Sum(ck => ck.NumOfCalculatedResultsSent) ?? 0;
            // Percentage of values received over values sent; with no values received it is 0.
            // Example: 50 received of 200 sent gives 25.
            UsedDataPercentage = (TotalValuesReceived == 0 ? 0.0 : ((double)TotalValuesReceived * 100.0 / TotalValuesSent)).Round(2);
        }
    }

    public class FunctionPerformanceSummaryAggregate : PerformanceSummaryWithIdsAggregateBase<FunctionPerformanceSummary>
    {
        public int TotalFunctionsCalls { get; set; }
        public double TotalUsedDataPercentage { get; set; }

        /// <summary>
        /// base.Stop first runs SetTotal on each item, so the per-item totals summed here are up to
        /// date.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            TotalFunctionsCalls = Items.Sum(f => f.TotalFunctionCalls);
            var totalValuesReceivedSum = Items.Sum(f => f.TotalValuesReceived);
            var totalValuesSentSum = Items.Sum(f => f.TotalValuesSent);
            // Computed from the summed counts, not by averaging the item percentages. Example:
            // items with 50 of 100 and 10 of 100 give 60 of 200, which is 30 rather than the
            // average of 50 and 10.
            TotalUsedDataPercentage = totalValuesReceivedSum == 0 ? 0 : ((double)totalValuesReceivedSum * 100.0 / totalValuesSentSum).Round(2);
        }
    }
}
