/*
 * Summary for one report refresh: it holds one aggregate per entity kind and measures the overall
 * refresh time. Start records the start time and a formatted start date, and Stop stores the
 * elapsed seconds.
 */
using System;
using Newtonsoft.Json;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using AddinInterfaces.Interfaces;
using System.Collections.Concurrent;

namespace AddinInterfaces.Models.Performance
{
    public class RefreshPerformanceSummary : IPerformanceSummary
    {
        private DateTime _startTime = DateTime.MinValue;

        public string ReportStartDate { get; set; }
        public ExTableRefreshSummaryAggregate ExTablesRefreshSummary { get; set; } = new ExTableRefreshSummaryAggregate();
        public DynamicRangePerformanceSummaryAggregate DynamicRangesRefreshSummary { get; set; } = new DynamicRangePerformanceSummaryAggregate();
        public FunctionPerformanceSummaryAggregate FunctionRefreshSummary { get; set; } = new FunctionPerformanceSummaryAggregate();
        public ReportPerformanceSummaryAggregate ReportsRefreshSummary { get; set; } = new ReportPerformanceSummaryAggregate();
        public BudgetPerformanceSummaryAggregate BudgetsRefreshSummary { get; set; } = new BudgetPerformanceSummaryAggregate();
        public CalculationModeSwitchPerformanceAggregate CalculationModeSwitches { get; set; } = new CalculationModeSwitchPerformanceAggregate();
        public double? TotalTime { get; set; }

        public void Stop()
        {
            TotalTime = DateUtils.GetTotalTimeUtc(_startTime).TotalSeconds.Round(2);
        }

        public void Cancel()
        {
            _startTime = DateTime.MinValue;
        }

        /// <summary>
        /// Only the overall clock starts here; each child aggregate has its own Start and Stop and
        /// is not cleared or started by this call.
        /// </summary>
        public void Start()
        {
            _startTime = DateTime.UtcNow;
            ReportStartDate = _startTime.ToStandardDateTime();
        }
    }
}
