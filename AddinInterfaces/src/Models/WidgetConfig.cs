using System;
using System.Collections.Generic;
using System.Linq;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;
using Talvezo.DotNet.ServerModels;
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Models
{
    public class WidgetConfig
    {
        /// <summary>
        /// With the default of true, a widget loaded without cached data counts as an old table
        /// unless it is a metric.
        /// </summary>
        public bool TableMode { get; set; } = true; //new widgets response does not include table_mode, so default true; actual value exists only in the caching flow
        public WidgetConfig() { }
        public string Key { get; set; }

        /// <summary>
        /// Deprecated: prefer <see cref="Kind"/>, which accounts for metric widgets too. Kept as its own flag so the
        /// caching deserialization (which reads this as a boolean) keeps working.
        /// </summary>
        public bool NewFormula { get; set; }
        public bool NewTable { get; set; }

        /// <summary>
        /// True when this entry is a metric widget. Kept as its own flag so the caching deserialization keeps working.
        /// </summary>
        public bool Metric { get; set; }

        /// <summary>
        /// The functional kind of this widget - the single source of truth for formula vs. table vs. metric.
        /// </summary>
        [JsonIgnore]
        public WidgetKind Kind => WidgetKindExtensions.FromFlags(NewFormula, NewTable, Metric);
        public long LastRefresh { get; set; }
        public string WidgetName { get; set; }
        public long LastTemplateRefresh { get; set; }
        public long ServerUpdateTime { get; set; }
        public TableVersion TableVersion { get; set; }
        public void SetTemplateUpdated(long time)
        {
            LastTemplateRefresh = time;
        }

        public void SetTemplateUpdatedNow()
        {
            SetTemplateUpdated(DateUtils.UnixTimestampLong(DateTime.UtcNow));
        }

        /// <summary>
        /// A key without a readable id yields 0.
        /// </summary>
        public int Id => WidgetBaseInfo.IdOrZeroFromKey(Key);
    }

    /// <summary>
    /// Convenience checks for a widget's config.
    /// </summary>
    public static class WidgetHelpers
    {
        public static int SafeSchemaId(this AddinInterfaces.Models.Widgets.WidgetBaseInfo widget) => widget?.SchemaId ?? 0;
        public static string SafeSchemaName(this AddinInterfaces.Models.Widgets.WidgetBaseInfo widget) => widget?.SchemaName;
        public static string SafeIdName(this AddinInterfaces.Models.Widgets.WidgetBaseInfo widget) => $"{widget.SafeSchemaId()} {widget.SafeSchemaName()}";

        public static bool IsNewFormula(this WidgetConfig widgetConfig) => widgetConfig != null && widgetConfig.NewFormula;

        public static bool IsNewTable(this WidgetConfig widgetConfig) => widgetConfig != null && widgetConfig.NewTable;

        /// <summary>
        /// Formulas (including metrics) are what the add-in recognises as "function" data calls: cached separately, expired separately and shown under the
        /// "formulas" section. Metrics count as new formulas in every other respect, so they ride along here rather than through
        /// <see cref="IsNewFormula"/> - which stays false for a metric, which is exactly what the new-formula filter relies on.
        /// </summary>
        public static bool UsesFunctionDataCall(this WidgetConfig widgetConfig) => widgetConfig != null && (widgetConfig.NewFormula || widgetConfig.Metric);

        /// <summary>
        /// True only for a metric widget. Pass-through of the stored <see cref="WidgetConfig.Metric"/> flag.
        /// </summary>
        public static bool IsMetric(this WidgetConfig widgetConfig) => widgetConfig != null && widgetConfig.Metric;

        public static bool IsOldTable(this WidgetConfig widgetConfig) => widgetConfig != null && !widgetConfig.Metric && widgetConfig.TableMode;

        /// <summary>
        /// True for either table flavour - a new table (<see cref="WidgetConfig.NewTable"/>) or an
        /// old table (<see cref="WidgetConfig.TableMode"/>). Never true for a metric.
        /// </summary>
        public static bool IsAnyTableVersion(this WidgetConfig widgetConfig) => widgetConfig != null && !widgetConfig.Metric && (widgetConfig.NewTable || widgetConfig.TableMode);

        /// <summary>
        /// True when the widget's key and the other key point at the same widget (same widget id).
        /// </summary>
        public static bool IsSameWidget(this AddinInterfaces.Models.Widgets.WidgetBaseInfo widget, string otherKey) => IsSameWidget(widget.Key, otherKey);

        /// <summary>
        /// True when the widget's key and the other key point at the same widget (same widget id).
        /// </summary>
        public static bool IsSameWidget(this WidgetConfig widget, string otherKey) => IsSameWidget(widget.Key, otherKey);

        /// <summary>
        /// True when this widget is of the given kind and matches the other key. Formula and table cells can share a key,
        /// so matching by key alone would mix them up. A metric is a first-class kind, so it matches only another metric
        /// and never a new formula.
        /// </summary>
        public static bool IsSameWidget(this AddinInterfaces.Models.Widgets.WidgetBaseInfo widget, string otherKey, WidgetKind kind) => widget != null && widget.Kind == kind && IsSameWidget(widget.Key, otherKey);

        /// <summary>
        /// True when this widget is of the given kind and matches the other key. Formula and table cells can share a key,
        /// so matching by key alone would mix them up. A metric is a first-class kind, so it matches only another metric
        /// and never a new formula.
        /// </summary>
        public static bool IsSameWidget(this WidgetConfig widget, string otherKey, WidgetKind kind) => widget != null && widget.Kind == kind && IsSameWidget(widget.Key, otherKey);

        /// <summary>
        /// Keys match when equal, or when key1 is one of the keys built from key2's id with
        /// variants 0-2; the check is not symmetric.
        /// </summary>
        public static bool IsSameWidget(string key1, string key2)
        {
            if (key1 == key2)
                return true;

            // An unreadable key2 gives id 0, so it still matches any key1 built for id 0.
            var id = WidgetBaseInfo.IdOrZeroFromKey(key2);
            var matchingKeys = new HashSet<string> {
                WidgetBaseInfo.BuildWidgetKey(id, 0),
                WidgetBaseInfo.BuildWidgetKey(id, 1),
                WidgetBaseInfo.BuildWidgetKey(id, 2)
            };

            return matchingKeys.Contains(key1);
        }
    }

    public class WidgetConfigs : List<WidgetConfig>
    {
        public WidgetConfigs() { }
        public WidgetConfigs(IEnumerable<WidgetConfig> add) : base(add) { }

        /// <summary>
        /// Matching on key and kind lets a formula and a table with the same key live side by side
        /// as separate entries.
        /// </summary>
        public void AddOrUpdate(WidgetConfig config)
        {
            if (config == null)
                return;

            // a formula and a table can share a key, so match on the type, not just the key
            var oldWidget = GetForWidget(config.Key, config.Kind);
            if (oldWidget == null)
                Add(config);
            else
            {
                oldWidget.TableMode = config.TableMode;
                oldWidget.LastRefresh = config.LastRefresh;
                oldWidget.NewFormula = config.NewFormula;
                oldWidget.WidgetName = config.WidgetName;
                oldWidget.NewTable = config.NewTable;
                oldWidget.Metric = config.Metric;
                // Key, ServerUpdateTime and TableVersion stay as they were on the existing entry.
                oldWidget.SetTemplateUpdated(config.LastTemplateRefresh);
            }
        }

        public bool TryMarkTableNewImpl(string key)
        {
            // Only table-kind entries qualify, and the key must match exactly apart from letter
            // case, with no key-variant matching.
            var widget = this.FirstOrDefault(c => c.Kind == WidgetKind.Table && string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase));
            if (widget == null)
                return false;
            widget.TableVersion = TableVersion.newImpl;
            return true;
        }

        public void AddOrUpdate(WidgetConfigs configs)
        {
            if (configs.IsNullOrEmpty())
                return;

            foreach (var element in configs)
            {
                AddOrUpdate(element);
            }
        }

        /// <summary>
        /// Skips metrics and ignores kind, so with a formula and a table on one key the first in
        /// list order wins.
        /// </summary>
        public WidgetConfig GetForWidget(string key)
        {
            if (this.Count == 0) return null;

            return this.FirstOrDefault(a => !a.IsMetric() && a.IsSameWidget(key));
        }

        /// <summary>
        /// The entry for that widget of that kind. Keys don't identify the type, so widgets are told apart by the key
        /// and the kind rather than the key alone.
        /// </summary>
        public WidgetConfig GetForWidget(string key, WidgetKind kind)
        {
            if (this.Count == 0) return null;

            return this.FirstOrDefault(a => a.IsSameWidget(key, kind));
        }

        public WidgetConfigs GetFunctions()
        {
            if (this.Count == 0) return new WidgetConfigs();

            return new WidgetConfigs(this.Where(a => a.Kind == WidgetKind.Formula));
        }

        public WidgetConfigs GetNewTables()
        {
            if (this.Count == 0) return new WidgetConfigs();

            return new WidgetConfigs(this.Where(a => a.Kind == WidgetKind.Table));
        }

        /// <summary>
        /// Returns a copy of this list with the stored metrics that it lacks added. Only metrics are copied.
        /// </summary>
        public WidgetConfigs WithMetricsFrom(WidgetConfigs stored)
        {
            // The copy is shallow: entries are shared with this list, and the metrics are shared
            // with the stored list.
            var result = new WidgetConfigs(this);
            if (stored.IsNullOrEmpty()) return result;

            foreach (var metric in stored.GetMetrics())
            {
                if (result.GetForWidget(metric.Key, WidgetKind.Metric) == null)
                    result.Add(metric);
            }

            return result;
        }

        public WidgetConfigs GetMetrics()
        {
            if (this.Count == 0) return new WidgetConfigs();

            return new WidgetConfigs(this.Where(a => a.IsMetric()));
        }

        public WidgetConfig GetById(int id)
        {
            // Matches on the id read from the key, so several key variants of one widget can
            // match; the first wins.
            return this.FirstOrDefault(a => a.Id == id && !a.IsMetric());
        }

        /// <summary>
        /// An old widget has none of the new-formula, new-table or metric flags set.
        /// </summary>
        public WidgetConfigs OldWidgetsOnly => new WidgetConfigs(this.Where(w => !w.IsNewFormula() && !w.IsNewTable() && !w.IsMetric()));

        public List<int> AllIds => this.Count == 0 ? new List<int>() : this.Select(a => a.Id).ToList();

        public List<int> AllIdsFromKey => this.Count == 0 ? new List<int>() : this.Select(a => WidgetBaseInfo.IdOrZeroFromKey(a.Key)).ToList();
    }
}
