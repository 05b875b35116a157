/*
 * Generic timed list of summaries: Start clears the list and records the start time, items are
 * added in any order, and Stop stores the elapsed seconds, the item count and the list sorted by
 * each item's time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Performance
{
    public class PerformanceSummaryAggregateBase<T> : IPerformanceSummary where T : IPerformanceSummary
    {
        DateTime _startTime = DateTime.MinValue;
        public List<T> Items { get; set; } = new List<T>();
        public double? TotalTime { get; set; }
        public int Count { get; set; }

        public void Add(T item)
        {
            Items.Add(item);
        }

        public virtual void Start()
        {
            Items.Clear();
            _startTime = DateTime.UtcNow;
        }

        public virtual void Stop()
        {
            TotalTime = DateUtils.GetTotalTimeUtc(_startTime).TotalSeconds.Round(2);
            // Sorted from slowest to fastest; items with a null TotalTime come last.
            Items = Items.OrderByDescending(i => i.TotalTime).ToList();
            Count = Items.Count;
        }

        public void Cancel()
        {
            _startTime = DateTime.MinValue;
        }

    }
}
