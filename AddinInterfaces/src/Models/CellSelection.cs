/*
 * Collects the cells picked for an operation, each tied to a widget, an aggregation function and a
 * key. Alongside them it holds side results: missing named ranges, unloaded metric calls, and
 * flags for skipped dynamic or unresolved references. Every lookup scans the list linearly. The
 * first entry decides which widget FirstWidget and AddressesForFirstWidget report on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Utils.Extensions;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Models
{
    public class CellSelection
    {
        /// <summary>
        /// Joins widget key, sheet and address with underscores, sheet before address, e.g. ("w1",
        /// "A1", "S") gives "w1_S_A1".
        /// </summary>
        public static string BuildKey(string widgetKey, string address, string sheet)
        {
            return widgetKey + "_" + sheet + "_" + address;
        }
        public Range Cell { get; set; }
        public Widgets.Widget Widget { get; set; }
        public string AggFunction { get; set; }

        public string Key { get; set; }
    }
    public class CellSelections : List<CellSelection>
    {
        public HashSet<string> MissingFunctionNamedRanges { get; set; } = new HashSet<string>();
        public List<UnloadedMetricCall> UnloadedMetricCalls { get; } = new List<UnloadedMetricCall>();

        public bool SkippedDynamicRef { get; set; }

        public bool SkippedUnresolvedRef { get; set; }



        public bool HasKey(string key)
        {
            return this.Any(a => a.Key == key);
        }

        public int AggregationsCount
        {
            get
            {
                // Counts distinct AggFunction values, so cells using SUM, SUM and AVG give 2; null
                // functions form one group.
                return this.GroupBy(a =>
                 {
                     return a.AggFunction;
                 }).Count();
            }
        }

        public System.Collections.Generic.IList<Widgets.Widget> UniqueWidgets
        {
            get
            {
                // Keeps the first widget seen for each Widget.Key; every entry needs a non-null
                // Widget here.
                return this.DistinctBy(a => a.Widget.Key).Select(a => a.Widget).ToList();
            }
        }

        public IList<Range> CellsForWidget(Widgets.Widget widget)
        {
            // Widgets are matched by reference, not by key.
            return this.Where(w => w.Widget == widget).Select(b => b.Cell).ToList();
        }

        public void AddUnloadedMetricCalls(IEnumerable<UnloadedMetricCall> calls)
        {
            foreach (var call in calls)
            {
                // Skips calls whose Key is already stored, which also drops duplicates inside the
                // incoming batch.
                if (UnloadedMetricCalls.All(c => c.Key != call.Key))
                {
                    UnloadedMetricCalls.Add(call);
                }
            }
        }
        public Widgets.Widget FirstWidget
        {
            get
            {
                return Count == 0 ? null : this[0].Widget;
            }
        }
        public HashSet<string> AddressesForFirstWidget
        {
            get
            {
                var widget = FirstWidget;
                if (widget == null)
                    return null;

                HashSet<string> result = new HashSet<string>();
                var itms = this.Where(w => w.Widget == widget);
                foreach (var item in itms)
                {
                    // Merges the addresses of every cell of the first widget, so overlapping cells
                    // are listed once.
                    result.UnionWith(item.Cell.TryGetAddresses());


                }
                return result;
            }
        }
    }
}
