/*
 * Collects performance records keyed by kind and id, merging records that share a key. Start
 * clears everything and starts the clock, AddOrUpdate and AddMany fill the map, and Stop finalizes
 * each record with SetTotal and publishes them as Items sorted by time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.Interfaces;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Performance
{
    public abstract class PerformanceSummaryWithIdsAggregateBase<T> : IPerformanceSummary where T : PerformanceSummaryBase
    {
        protected DateTime _startTime = DateTime.MinValue;
        /// <summary>
        /// The key includes Kind, so the same id under two kinds gives two entries; a null Kind is
        /// a key of its own.
        /// </summary>
        protected ConcurrentDictionary<(WidgetKind?, int), T> _idToItemsMap { get; set; } = new ConcurrentDictionary<(WidgetKind?, int), T>();
        public virtual List<T> Items { get; set; } = new List<T>();
        public double? TotalTime { get; set; }
        public int Count { get; set; }

        public T GetById(int id, WidgetKind? kind = null)
        {
            return _idToItemsMap.TryGetValue((kind, id), out var value) ? value : null;
        }

        /// <summary>
        /// Records without an Id are silently skipped. The first record for a key is stored, and
        /// later ones are merged into it through Update, so the stored object is the one that
        /// changes.
        /// </summary>
        public void AddOrUpdate(T item)
        {
            if (item.Id == null)
            {
                return;
            }

            var existingItem = GetById(item.Id.Value, item.Kind);
            if (existingItem == null)
            {
                _idToItemsMap.TryAdd((item.Kind, item.Id.Value), item);
            }
            else
            {
               existingItem.Update(item);   
            }
        }

        public void AddMany(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                AddOrUpdate(item);
            }
        }

        public virtual void Start() 
        {
            _idToItemsMap.Clear();
            Items.Clear();
            _startTime = DateTime.UtcNow;
        }

        public virtual void Stop()
        {
            TotalTime = DateUtils.GetTotalTimeUtc(_startTime).TotalSeconds.Round(2);
            // Totals must be set before sorting, because the sort reads the TotalTime that
            // SetTotal may recompute.
            foreach(var item in _idToItemsMap.Values)
            {
                item.SetTotal();
            }

            // Items is rebuilt from the map, so entries placed in Items directly rather than
            // through AddOrUpdate are lost here.
            Items = _idToItemsMap.Values.OrderByDescending(i => i.TotalTime).ToList();
            Count = Items.Count;
        }

        public virtual void Cancel() 
        {
            _startTime = DateTime.MinValue;
        }

    }
}
