/*
 * Keeps the add-in's widgets in a case-insensitive concurrent dictionary keyed by each widget's
 * KeyAndType, and runs bulk operations over them: state resets, filtered views, lookups, removal
 * with workbook cleanup, forced recalculation with performance timing, and a fingerprint of
 * outstanding missing data. The filtered views return new Widgets instances that hold the same
 * Widget objects and copy Ctrl across. Code holding a view can therefore still raise events,
 * remove widgets or recalculate through it. Ctrl is the shared state behind events, named ranges,
 * data storage and server data, so it must be set before AddOrReplaceWidget, RemoveWidget or the
 * server-update methods are used. Removal runs a fixed sequence: before-delete event, dictionary
 * removal, named-range and filter cleanup, after-delete event, then table config deletion.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Performance;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using ExcelExtensions;
using Microsoft.Extensions.Logging;
using Excel = Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AddinInterfaces.Models.Widgets
{
    /// <summary>
    /// Every constructor uses an invariant-culture, case-insensitive comparer, so keys that differ
    /// only in case are the same entry. Because the key is KeyAndType, one widget key can appear
    /// once per kind.
    /// </summary>
    public class Widgets : ConcurrentDictionary<string, Widget>
    {
        /// <summary>
        /// Leaves Ctrl null, so the methods that dereference Ctrl fail until it is assigned.
        /// </summary>
        public Widgets(Widget w) : this(w, null)
        {
        }

        public Widgets(Widget w, ControlObjects ctrl)
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
            Ctrl = ctrl;

            if (w != null)
            {
                // A null widget leaves the collection empty; otherwise the widget is stored under
                // its KeyAndType.
                this[w.KeyAndType] = w;
            }
        }

        public Widgets(IEnumerable<Widget> widgets)
            : this(widgets, null)
        {
        }

        public Widgets(IEnumerable<Widget> widgets, ControlObjects ctrl)
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
            Ctrl = ctrl;
            // Nulls are skipped, and a later widget with the same KeyAndType overwrites an earlier
            // one (last wins). A null sequence throws from the foreach.
            AddRange(widgets);
        }

        public ControlObjects Ctrl { get; set; }

        /// <summary>
        /// Ctrl stays null here as well; the filtered views assign it through an object initializer
        /// after calling the sequence constructor.
        /// </summary>
        public Widgets() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        /// <summary>
        /// Clears per-widget data and errors first, then the missing-data maps and accumulated
        /// keys, then the per-request queries and client errors. The two helper calls repeat a loop
        /// over the same widgets.
        /// </summary>
        public void CleanAllData()
        {
            foreach (Widget widget in Values)
            {
                widget?.CleanData();
                widget?.CleanErrors();
            }

            CleanMissingData();
            CleanRequestData();
        }

        /// <summary>
        /// Resets only volatile request state; the accumulated server caches are left alone, which
        /// is the reverse of InvalidateAccumulatedServerData.
        /// </summary>
        public void CleanRequestData()
        {
            foreach (Widget widget in Values)
            {
                widget?.RequestDataQueries.Clear();
                widget?.NewFunctionClientErrors.Clear();
            }
        }

        public void SetIsRefreshing(bool mode)
        {
            foreach (Widget widget in Values)
            {
                if (widget != null)
                    widget.IsRefreshing = mode;
            }
        }

        public void SetIsNewVersion(bool mode)
        {
            foreach (Widget widget in Values)
            {
                if (widget != null)
                    widget.IsNewVersion = mode;
            }
        }

        /// <summary>
        /// A Widgets argument binds to the other overload, because it enumerates key/value pairs
        /// rather than Widget values.
        /// </summary>
        public void AddRange(IEnumerable<Widget> widgets)
        {
            foreach (Widget w in widgets)
            {
                if (w != null)
                    this[w.KeyAndType] = w;
            }
        }

        public void AddRange(Widgets widgets)
        {
            // Each entry is re-keyed by its value's KeyAndType, not by the key it had in the
            // source collection.
            foreach (var widget in widgets)
            {
                if (widget.Value != null)
                    this[widget.Value.KeyAndType] = widget.Value;
            }
        }

        /// <summary>
        /// The key is checked before the assignment so that the event tells listeners whether an
        /// existing entry was replaced (edited) or a new one added. Both events fire after the
        /// widget is already in the collection. Unlike RemoveWidget, there is no null check on
        /// WidgetEventsPublisher.
        /// </summary>
        public void AddOrReplaceWidget(ICallContext context, Widget widget)
        {
            bool contains = ContainsKey(widget.KeyAndType);
            this[widget.KeyAndType] = widget;
            if (contains)
            {
                Ctrl.WidgetEventsPublisher.RaiseWidgetEdited(context, widget);
            }
            else
            {
                Ctrl.WidgetEventsPublisher.RaiseWidgetAdded(context, widget);
            }
        }

        public Widget FirstWidget()
        {
            // On an empty collection, FirstOrDefault yields a default pair whose Value is null.
            // ConcurrentDictionary gives no enumeration order, so which widget is returned is only
            // determined when there is exactly one.
            return this.FirstOrDefault().Value;
        }

        /// <summary>
        /// Any() tests for client keys in the map, so a key whose value set is empty still counts
        /// as missing data. Errored widgets are ignored here but not in HasMissingData.
        /// </summary>
        public bool HasMissingDataAndNotError => Count != 0 && this.Any(l => !l.Value.HasLastError && l.Value.ClientKeyToMissingValues.Any());

        public bool HasMissingData => Count != 0 && this.Any(l => l.Value.ClientKeyToMissingValues.Any());

        public Widgets NoErrorWidgets => new Widgets(Values.Where(k => k != null && !k.HasLastError)) { Ctrl = Ctrl };

        public Widgets CurrencyMissingWidgets => new Widgets(Values.Where(k => k != null && k.HasCurrencyMissingError)) { Ctrl = Ctrl };

        /// <summary>
        /// Errored widgets are split by kind: metric errors land here, while non-metric ones go to
        /// FetchErrorWidgets only when a fetch error or failed fetch is flagged.
        /// </summary>
        public Widgets MetricErrorWidgets => new Widgets(Values.Where(k => k != null && k.HasLastError && k.Kind == WidgetKind.Metric)) { Ctrl = Ctrl };

        public Widgets FetchErrorWidgets => new Widgets(Values.Where(k => k != null && k.HasLastError && (k.HasFetchError || k.LastFetchFailed) && k.Kind != WidgetKind.Metric)) { Ctrl = Ctrl };

        /// <summary>
        ///     Multiset-style, order-independent fingerprint of the current missing data set across all widgets in this
        ///     collection. Each (widgetKey, clientKey, value) triple is hashed (FNV-1a) and the per-triple hashes are
        ///     summed, so two states only match when both the exact keys AND the exact VALUES match.
        /// </summary>
        public ulong MissingDataFingerprint() => MissingDataFingerprint(out _, out _);

        /// <summary>
        ///     Same multiset-sum fingerprint as <see cref="MissingDataFingerprint()"/>, but ALSO reports two counts
        ///     accumulated in the same pass: <paramref name="outstandingKeys"/> = total count of outstanding
        ///     (widget, clientKey, value) entries of widgets without errors, and <paramref name="erroredWidgets"/> =
        ///     count of widgets with HasLastError set.
        /// </summary>
        public ulong MissingDataFingerprint(out ulong outstandingKeys, out ulong erroredWidgets)
        {
            // count and totalKeys are incremented together, so both end with the number of
            // (widget, clientKey, value) entries hashed.
            ulong sum = 0UL;
            ulong count = 0UL;
            ulong totalKeys = 0UL;
            ulong errored = 0UL;
            foreach (KeyValuePair<string, Widget> pair in this)
            {
                Widget widget = pair.Value;
                if (widget == null)
                {
                    continue;
                }

                // An errored widget adds to the errored count but contributes nothing to the hash
                // or the key count, even if it still has missing values.
                if (widget.HasLastError)
                {
                    errored++;
                    continue;
                }

                Dictionary<string, HashSet<string>> missingValues = widget.ClientKeyToMissingValues;
                if (missingValues == null || missingValues.Count == 0)
                {
                    continue;
                }

                // The widget-key prefix is hashed once and extended per client key, then per
                // value. Each entryHash therefore equals what Fnv1aOf returns for the same three
                // strings, without rehashing the shared prefix.
                ulong widgetHash = FnvOffsetBasis;
                AppendLengthPrefixed(ref widgetHash, widget.Key);
                foreach (KeyValuePair<string, HashSet<string>> pairs in missingValues)
                {
                    if (pairs.Value == null)
                    {
                        continue;
                    }

                    // Each entry hash is summed independently, so the result does not depend on
                    // the enumeration order of the dictionary or the HashSet.
                    ulong afterClientKey = widgetHash;
                    AppendLengthPrefixed(ref afterClientKey, pairs.Key);
                    foreach (string value in pairs.Value)
                    {
                        ulong entryHash = afterClientKey;
                        AppendLengthPrefixed(ref entryHash, value);
                        sum += entryHash; // commutative across all widgets/keys/values
                        count++;
                        totalKeys++;
                    }
                }
            }

            outstandingKeys = totalKeys;
            erroredWidgets = errored;
            // Mixing in the entry count separates states whose hash sums collide but whose sizes
            // differ. Example: no missing data gives 0 * prime + 0 = 0, and a single entry with
            // hash h gives h * prime + 1.
            return sum * FnvPrime + count;
        }

        /// <summary>
        /// These are the standard 64-bit FNV offset basis and FNV prime.
        /// </summary>
        private const ulong FnvOffsetBasis = 14695981039346656037UL;
        private const ulong FnvPrime = 1099511628211UL;

        /// <summary>
        /// Produces the same per-entry hash that the fingerprint loop builds incrementally.
        /// </summary>
        private static ulong Fnv1aOf(string widgetKey, string clientKey, string value)
        {
            ulong hash = FnvOffsetBasis;
            AppendLengthPrefixed(ref hash, widgetKey);
            AppendLengthPrefixed(ref hash, clientKey);
            AppendLengthPrefixed(ref hash, value);
            return hash;
        }

        /// <summary>
        /// Mixing the length before the characters also keeps split points apart: ("ab", "c") mixes
        /// lengths 2 then 1, while ("a", "bc") mixes 1 then 2, so the concatenations hash
        /// differently. A null string mixes (uint)-1, and each char is XORed in as its full 16-bit
        /// value.
        /// </summary>
        private static void AppendLengthPrefixed(ref ulong hash, string text)
        {
            // Mix in the length first so that null and "" hash differently.
            hash = unchecked((hash ^ (uint)(text != null ? text.Length : -1))) * FnvPrime;
            if (text == null)
            {
                return;
            }

            foreach (char ch in text)
            {
                hash = unchecked((hash ^ ch) * FnvPrime);
            }
        }

        /// <summary>
        /// Clears both the current missing-value map and the accumulated missing keys, unlike
        /// CleanAccumulatedMissingData. Null entries are not skipped here.
        /// </summary>
        public void CleanMissingData()
        {
            foreach (Widget widget in Values)
            {
                widget.ClientKeyToMissingValues.Clear();
                widget.AccumulatedMissingKeys.Clear();
            }
        }

        public void StartFetchRetryBudget()
        {
            foreach (Widget widget in Values)
            {
                widget?.StartFetchRetryBudget();
            }
        }

        /// <summary>
        /// Only the HasLastError flag is reset; stored error details are left as they are, whereas
        /// CleanAllData calls CleanErrors for those.
        /// </summary>
        public void SetNoErrors()
        {
            foreach (Widget widget in Values)
            {
                widget.HasLastError = false;
            }
        }

        /// <summary>
        /// Duplicates are kept, so several widgets on one schema repeat its id.
        /// </summary>
        public List<int> AllWidgetIds => Values.Select(o => o.SchemaId).ToList();

        /// <summary>
        /// Metrics and widgets without a template id are excluded; ids stay in widget order,
        /// including duplicates.
        /// </summary>
        public List<int> AllTemplateIds => Values.Where(f => f.Schema?.TemplateId != null && !f.Config.IsMetric()).Select(o => o.Schema.TemplateId.ToIntOrZero()).ToList();

        public List<int> AllFunctionWidgetIds => Values.Where(a => a.Config.IsNewFormula()).Select(o => o.SchemaId).ToList();

        /// <summary>
        /// Function widgets count as added when they are persisted, or when they live only in
        /// memory but a formula has called them.
        /// </summary>
        public List<int> AddedFunctionWidgetIds => Values.Where(a => a.Config.IsNewFormula() && (!a.OnlyInMemory || a.CalledByFormula)).Select(o => o.SchemaId).ToList();

        /// <summary>
        /// Selects the in-memory widgets that a formula called, which is the subset
        /// AddedFunctionWidgetIds adds beyond the persisted ones.
        /// </summary>
        public Widgets CalledOnlyInMemory => new Widgets(Values.Where(a => a.OnlyInMemory && a.CalledByFormula), Ctrl);

        /// <summary>
        /// Every widget returned here has a non-null Schema with a TemplateId, which callers below
        /// rely on.
        /// </summary>
        public Widgets GetWidgetsForTemplateIds(string file, List<int> templateIds) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && b.Schema != null && b.Schema.TemplateId != null && templateIds.Contains(b.Schema.TemplateId.Value))) { Ctrl = Ctrl };

        /// <summary>
        /// Custom widget filters are collected first, and axes second, so a custom filter with the
        /// same id wins over an axis. An axis is added only when FindById finds nothing for its id
        /// yet, so for a given axis id only the first widget enumerated contributes one.
        /// </summary>
        public FilterValuesList GetWidgetGlobalFiltersV2(string file, int sourceTemplateId, List<int> includedFiltersIds)
        {
            Widgets widgets = GetWidgetsForTemplateIds(file, new List<int> { sourceTemplateId });
            FilterValuesList result = new FilterValuesList();
            foreach (KeyValuePair<string, Widget> pair in widgets)
            {
                // List-only filters and filters whose id is not in includedFiltersIds are dropped.
                result.AddRange(pair.Value.CustomWidgetFilters.Where(a => !a.ListOnly && includedFiltersIds.Contains(a.Filter.Id)));
            }

            foreach (KeyValuePair<string, Widget> pair in widgets)
            {
                if (pair.Value.Schema != null && !pair.Value.Schema.AllAxises.IsNullOrEmpty())
                {
                    IEnumerable<Axis> axises = pair.Value.Schema.AllAxises.Where(a => includedFiltersIds.Contains(a.Id));
                    foreach (Axis axis in axises)
                    {
                        if (result.FindById(axis.Id) == null)
                        {
                            LogHelper.Info(file + ", adding widget axis for widget " + pair.Value.Key);
                            Filter widgetAxis = new Filter(axis) { WidgetKey = pair.Value.Key };
                            result.Add(new FilterValues(widgetAxis) { Widget = pair.Value });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For each field id, the schema's own filter is preferred, and a matching axis is the
        /// fallback. Nothing is deduplicated across widgets, so one id can appear once per matching
        /// widget. Schema is non-null here because GetWidgetsForTemplateIds filtered on it.
        /// </summary>
        public FilterValuesList GetWidgetGlobalFilters(string file, GlobalFieldList globalFilters)
        {
            Widgets widgets = GetWidgetsForTemplateIds(file, globalFilters.AllTemplateIds);
            FilterValuesList result = new FilterValuesList();
            foreach (KeyValuePair<string, Widget> pair in widgets)
            {
                foreach (int includedId in globalFilters.AllFieldIds)
                {
                    Filter f = pair.Value.Schema.GetFilterById(includedId);
                    if (f != null)
                    {
                        result.Add(new FilterValues(pair.Value, f, f.ValuesAsString, null, null, false, false));
                    }
                    else if (!pair.Value.Schema.AllAxises.IsNullOrEmpty())
                    {
                        Axis axis = pair.Value.Schema.AllAxises.FirstOrDefault(a => a.Id == includedId);
                        if (axis != null)
                        {
                            Filter widgetFilter = new Filter(axis) { WidgetKey = pair.Value.Key };
                            // The axis-based filter is tagged with the widget key and the widget's
                            // template id as its TableId.
                            widgetFilter.TableId = pair.Value.TemplateIdOrZero;
                            result.Add(new FilterValues(widgetFilter) { Widget = pair.Value });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Passing tables = false returns every matching widget that is not any table version, not
        /// only pivots.
        /// </summary>
        public Widgets GetObjectsByTableField(string file, bool tables) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && (b.Config.IsAnyTableVersion() == tables))) { Ctrl = Ctrl };

        /// <summary>
        /// A widget whose TemplateId is null never equals templateId, so it is excluded.
        /// </summary>
        public Widgets GetWidgetsForTemplateId(string file, int templateId) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && b.Schema != null && b.Schema.TemplateId == templateId)) { Ctrl = Ctrl };

        public Widgets GetFunctionsForSchemaId(string file, int schemaId) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && b.Schema?.Id == schemaId && b.Config.IsNewFormula())) { Ctrl = Ctrl };

        public Widgets GetTablesForSchemaId(string file, int schemaId) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && b.Schema?.Id == schemaId && b.Config.IsNewTable())) { Ctrl = Ctrl };

        /// <summary>
        /// Returns null when no table matches; if several match, the one returned depends on
        /// dictionary enumeration.
        /// </summary>
        public Widget GetTableForSchemaId(string file, int schemaId) => Values.FirstOrDefault(b => b.FilePath.CmpNoCase(file) && b.Schema?.Id == schemaId && b.Config.IsNewTable());

        /// <summary>
        ///     Kind-blind lookup: probes the dictionary at the key for each kind in <see cref="KindBlindLookupOrder" />,
        ///     then falls back to a linear scan over the non-metric widgets using
        ///     <see cref="WidgetHelpers.IsSameWidget(WidgetBaseInfo, string)" />.
        /// </summary>
        public Widget GetWidgetByKey(string key)
        {
            // Metrics are never probed and are excluded from the fallback scan, so a metric can
            // only be found through the overload that takes a kind.
            foreach (WidgetKind kind in KindBlindLookupOrder)
            {
                if (TryGetValue(BuildKeyAndType(key, kind), out Widget fastHit))
                {
                    return fastHit;
                }
            }

            return Values.FirstOrDefault(b => !b.Kind.IsMetric() && b.IsSameWidget(key));
        }

        /// <summary>
        /// The order decides ties: if the same key is stored as both Pivot and Formula, the Pivot
        /// entry is returned.
        /// </summary>
        private static readonly WidgetKind[] KindBlindLookupOrder = { WidgetKind.Pivot, WidgetKind.Formula, WidgetKind.Table };

        public Widget GetWidgetByKey(string key, WidgetKind kind)
        {
            // An exact KeyAndType hit avoids the linear IsSameWidget scan.
            if (TryGetValue(BuildKeyAndType(key, kind), out Widget fastHit))
            {
                return fastHit;
            }

            return Values.FirstOrDefault(b => b.IsSameWidget(key, kind));
        }

        public Widget GetFunctionByKey(string key)
        {
            // Probe as a formula first, then as a table.
            return GetWidgetByKey(key, WidgetKind.Formula) ?? GetWidgetByKey(key, WidgetKind.Table);
        }

        /// <summary>
        /// Probes go through the same WidgetBaseInfo builder used for KeyAndType, so the lookup
        /// keys match the stored keys.
        /// </summary>
        private static string BuildKeyAndType(string key, WidgetKind kind)
        {
            return WidgetBaseInfo.BuildKeyAndType(key, kind);
        }

        public Widget GetFunctionById(int id) => Values.FirstOrDefault(b => b.SafeSchemaId() == id && b.Config.IsNewFormula());

        public Widget GetFunctionByName(string name) => Values.FirstOrDefault(b => b.Config.IsNewFormula() && b.SafeSchemaName().CmpNoCase(name));

        public Widget GetTableByName(string name) => Values.FirstOrDefault(b => b.Config.IsNewTable() && b.ListName.CmpNoCase(name));

        public Widgets GetWidgetsBySchemaId(int schemaId) => new Widgets(Values.Where(b => b.SafeSchemaId() == schemaId)) { Ctrl = Ctrl };

        public Widgets GetWidgetsByFileName(string file) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file))) { Ctrl = Ctrl };

        public Widget GetMetricByNameRangeValue(string namedRangeValue)
        {
            // A named value that does not parse as a metric marker gives null without touching the
            // dictionary. Otherwise the parsed key is looked up as a Metric.
            if (WidgetBaseInfo.ParseNameRangeValue(namedRangeValue, out string key) != WidgetKind.Metric)
            {
                return null;
            }

            return GetWidgetByKey(key, WidgetKind.Metric);
        }

        public static bool IsMetricNameValue(string namedRangeValue)
        {
            return WidgetBaseInfo.ParseNameRangeValue(namedRangeValue, out _) == WidgetKind.Metric;
        }

        public Widgets GetPickerWidgetsByFileName(string file) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && !b.Config.IsMetric())) { Ctrl = Ctrl };

        public Widgets GetFunctionWidgetsByFileName(string file, bool includeMetrics = false) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && (b.Config.IsNewFormula() || includeMetrics && b.Config.IsMetric()))) { Ctrl = Ctrl };

        public Widgets GetMetricWidgetsByFileName(string file) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && b.Config.IsMetric())) { Ctrl = Ctrl };

        public Widgets GetNewTableWidgetsByFileName(string file) => new Widgets(Values.Where(b => b.FilePath.CmpNoCase(file) && b.Config.IsNewTable())) { Ctrl = Ctrl };

        /// <summary>
        /// Only dictionary entries are removed. No delete events fire and no named ranges are
        /// cleaned, unlike RemoveWidget. The loop runs over a separate view, so removing from this
        /// collection does not disturb the enumeration.
        /// </summary>
        public void ClearForFile(ICallContext context)
        {
            LogHelper.Info("ClearForFile -> file=" + context.FilePath);
            foreach (KeyValuePair<string, Widget> pair in GetWidgetsByFileName(context.FilePath))
            {
                TryRemove(pair.Value.KeyAndType, out _);
            }
        }

        /// <summary>
        /// Uses the kind-blind lookup, so a metric key resolves to null here and nothing is
        /// removed.
        /// </summary>
        public void RemoveWidget(ICallContext context, string key)
        {
            RemoveWidget(context, GetWidgetByKey(key));
        }

        /// <summary>
        /// The before-delete event fires while the widget is still in the collection and its names
        /// still exist; the after-delete event fires once both are gone. Ctrl must be non-null,
        /// although WidgetEventsPublisher may be null.
        /// </summary>
        public void RemoveWidget(ICallContext context, Widget w)
        {
            if (w == null)
            {
                return;
            }

            LogHelper.Info("RemoveWidgets " + w.Key);
            Ctrl.WidgetEventsPublisher?.RaiseWidgetBeforeDelete(context, w);
            TryRemove(w.KeyAndType, out _);
            CleanNamedRanges(context, w);
            Ctrl.WidgetEventsPublisher?.RaiseWidgetAfterDelete(context, w);
            // Table widgets additionally lose their stored table configuration in the document.
            if (w.Config.IsNewTable())
            {
                Ctrl.DataStorage.DeleteTableConfigStorage(context.RunningApp.Document, w.Key);
            }
        }

        /// <summary>
        /// Each cleanup area sits in its own try block, so a failure deleting one set of names is
        /// logged and the later cleanups still run.
        /// </summary>
        private void CleanNamedRanges(ICallContext context, Widget w)
        {
            LogHelper.Info("CleanNamedRanges " + w.Key);
            Excel.Workbook workbook = context.RunningApp.Document.AsWorkbook();
            var nameMgr = Ctrl.NameRangesManager;
            try
            {
                if (w.Config.IsMetric())
                {
                    // A metric shares WidgetControlNamedRange with the non-metric widgets on the same schema; only
                    // remove the control when the name still points at this metric.
                    if (WidgetBaseInfo.ParseNameRangeValue(nameMgr.TryGetNamedValueAsString(workbook, w.WidgetControlNamedRange), out string markerKey) == WidgetKind.Metric && markerKey == w.Key)
                    {
                        w.RemoveWidgetControl(workbook, nameMgr);
                    }

                    // This return exits the whole method, so a metric skips the start/end names,
                    // the filter names, the ribbon filter cleanup and the table deletion.
                    return;
                }

                w.RemoveWidgetControl(workbook, nameMgr);
                // The start and end marker names are deleted only for non-metric widgets.
                nameMgr.SafeDeleteName(workbook, w.StartWidgetNamedRange, true);
                nameMgr.SafeDeleteName(workbook, w.EndWidgetNamedRange, true);
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "CleanNamedRanges", null, true);
            }

            try
            {
                foreach (FilterValues filter in w.CustomWidgetFilters)
                {
                    if (filter.Filter != null)
                    {
                        nameMgr.SafeDeleteName(workbook, filter.Filter.NameNamedRange, true);
                        nameMgr.SafeDeleteName(workbook, filter.Filter.ValueNamedRange, true);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "Remove widget filters", null, true);
            }

            try
            {
                // Ribbon filters for this widget key are removed both from the copy stored in the
                // document and from the server data held for the widget's file.
                Ctrl.DataStorage.LoadRibbonFilters(context.RunningApp.Document)?.DeleteByWidgetKey(w.Key);
                Ctrl.WP.GetOrCreateServerData(w.FilePath).RemoveRibbonFilters(context, w.Key);
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "RemoveRibbonFilters", null, true);
            }

            try
            {
                if (w.Config.IsNewTable())
                {
                    LogHelper.Info("Try to delete table by name widget=" + w.Key + ", table=" + w.ListName);
                    // Table widgets also have their workbook table deleted, looked up by ListName.
                    workbook.TryDeleteTableByName(w.ListName);
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "Remove table", null, true);
            }
        }

        /// <summary>
        /// Returns the functionPerformanceInfo passed in, so null stays null.
        /// suppressRecalcIfHasCash skips the recalculation only for widgets that have flat-data
        /// cache, but those widgets are still timed.
        /// </summary>
        public FunctionPerformanceCalculateInfo ForceRecalc(ICallContext callContext, bool retry, bool suppressRecalcIfHasCash = false, FunctionPerformanceCalculateInfo functionPerformanceInfo = null)
        {
            // Without a running app or a name ranges manager no recalc can run, so skip them all.
            IRunningAppContextArgs runningApp = callContext?.RunningApp;
            AddinInterfaces.Interfaces.NameRanges.INameRangesManager nameMgr = Ctrl?.NameRangesManager;
            if (runningApp == null || nameMgr == null)
            {
                LogHelper.Warn("ForceRecalc: shared dependency null (runningApp=" + (runningApp == null ? "null" : "ok") + ", nameMgr=" + (nameMgr == null ? "null" : "ok") + "); skipping all recalcs");
                return functionPerformanceInfo;
            }

            foreach (Widget widget in Values)
            {
                if (widget == null)
                {
                    continue;
                }

                FunctionPerformanceSummary currentFunctionSummary = null;
                if (functionPerformanceInfo != null)
                {
                    // Summaries are matched by SchemaId and Kind. A missing one is created and
                    // registered so that OnForceRecalcEnded can find it later; if Entities is
                    // null, it is still timed but not registered.
                    currentFunctionSummary = functionPerformanceInfo.Entities?.GetById(widget.SchemaId, widget.Kind);
                    if (currentFunctionSummary == null)
                    {
                        currentFunctionSummary = new FunctionPerformanceSummary
                                                 {
                                                     Id = widget.SchemaId,
                                                     Kind = widget.Kind,
                                                     Name = widget.SchemaName
                                                 };
                        functionPerformanceInfo.Entities?.AddOrUpdate(currentFunctionSummary);
                    }
                }

                currentFunctionSummary?.StartRecalculatePerformance(functionPerformanceInfo.IsPriorApi);
                if (!suppressRecalcIfHasCash || !widget.HasFlatDataCash) //Don't resend recalculated functions
                {
                    widget.ForceFunctionRecals(runningApp, nameMgr, retry);
                }

                // Timing is stopped here only when the info asks for it; otherwise
                // OnForceRecalcEnded stops it. currentFunctionSummary is non-null on this path
                // because a non-null info always yields a found or newly created summary.
                if (functionPerformanceInfo is { StopPerformanceAfterForceFunctionCall: true })
                {
                    currentFunctionSummary.StopRecalculatePerformance(functionPerformanceInfo.IsPriorApi);
                }
            }

            return functionPerformanceInfo;
        }

        /// <summary>
        /// Stops the timings that ForceRecalc left running. It does nothing when they were already
        /// stopped per call, or when the info is not function performance info. Widgets without a
        /// summary are skipped.
        /// </summary>
        public void OnForceRecalcEnded(WidgetsPerformanceInfo widgetsPerformanceInfo)
        {
            if (widgetsPerformanceInfo is FunctionPerformanceCalculateInfo functionPerformanceCalculateInfo &&
                !functionPerformanceCalculateInfo.StopPerformanceAfterForceFunctionCall)
            {
                foreach (Widget widget in Values)
                {
                    functionPerformanceCalculateInfo.Entities.GetById(widget.SchemaId, widget.Kind)?.StopRecalculatePerformance(functionPerformanceCalculateInfo.IsPriorApi);
                }
            }
        }

        /// <summary>
        /// Only new-formula widgets on this file with the schema id are removed, each through the
        /// full RemoveWidget sequence. The view is separate from this collection, so removal is
        /// safe during the loop.
        /// </summary>
        public void RemoveFunctionById(ICallContext context, int id)
        {
            LogHelper.Info($"RemoveFunctionById -> id={id}");
            Widgets widgets = GetFunctionsForSchemaId(context.FilePath, id);
            foreach (KeyValuePair<string, Widget> pair in widgets)
            {
                RemoveWidget(context, pair.Value);
            }
        }

        /// <summary>
        /// Same pattern as RemoveFunctionById, but restricted to new-table widgets.
        /// </summary>
        public void RemoveTableById(ICallContext context, int id)
        {
            LogHelper.Info($"RemoveTableById -> id={id}");
            Widgets widgets = GetTablesForSchemaId(context.FilePath, id);
            foreach (KeyValuePair<string, Widget> pair in widgets)
            {
                RemoveWidget(context, pair.Value);
            }
        }

        /// <summary>
        /// Returns the first schema filter with the id from any widget; with several matches, which
        /// one wins depends on enumeration order. Returns null if none match.
        /// </summary>
        public Filter GetFilterById(int filterId)
        {
            foreach (Widget widget in Values.Where(a => a.Schema != null))
            {
                Filter f = widget.Schema.GetFilterById(filterId);
                if (f != null)
                {
                    return f;
                }
            }

            return null;
        }

        /// <summary>
        /// AllConfigs includes in-memory widgets; RegistryConfigs excludes them and is what gets
        /// saved to the document.
        /// </summary>
        public WidgetConfigs AllConfigs => new WidgetConfigs(this.Select(a => a.Value.Config));

        public WidgetConfigs RegistryConfigs => new WidgetConfigs(Values.Where(a => !a.OnlyInMemory).Select(a => a.Config));

        /// <summary>
        /// The table is looked up through Ctrl.WP.Widgets for the context, and exactly one match is
        /// required. After the schema reloads, the table takes the schema name, and the configs of
        /// every persisted widget in this collection for the file are saved. Any exception is
        /// logged and yields false.
        /// </summary>
        public async Task<bool> UpdateTableFromServer(ICallContext context, int id)
        {
            try

            {
                LogHelper.Info($"UpdateTableFromServer {context.FilePath}, id={id}");
                Widgets widgets = this.Ctrl.WP.Widgets.For(context).GetTablesForSchemaId(context.FilePath, id);
                if (widgets.Count != 1)
                {
                    LogHelper.Error($"Error getting table for {id}. Got {widgets.Count} results.");
                    return false;
                }

                Widget theWidget = widgets.FirstWidget();
                theWidget.Schema = await Ctrl.WP.TryReloadSchema(context, theWidget, theWidget.Config.Kind);
                theWidget.Config.WidgetName = theWidget.SchemaName;
                widgets = GetWidgetsByFileName(context.FilePath);
                Ctrl.DataStorage.SaveWidgetConfigs(context.RunningApp.Document, widgets.RegistryConfigs, true);
                return true;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "UpdateTableFromServer", null, true);
            }

            return false;
        }

        /// <summary>
        /// The old schema name is captured before the reload so that the workbook name can be
        /// renamed from it to the new one. If no function has the id, the resulting exception is
        /// caught and false is returned.
        /// </summary>
        public async Task<bool> UpdateFunctionFromServer(ICallContext context, int id)
        {
            try
            {
                LogHelper.Info($"UpdateFunctionFromServer {context.FilePath}, id={id}");
                Widget widget = Ctrl.WP.Widgets.For(context).GetFunctionById(id);
                string oldName = widget.SchemaName;

                Widget theWidget = widget;
                theWidget.Schema = await Ctrl.WP.TryReloadSchema(context, widget, widget.Config.Kind);
                widget.Config.WidgetName = widget.SchemaName;
                // Resumes on the UI synchronization context before the workbook is touched through
                // Excel interop.
                await Ctrl.WP.UiContext.SynchronizationContext;

                LogHelper.Info($"Renaming the named range. {context.FilePath}, id={id}");
                Excel.Workbook workbook = context.RunningApp.Document.AsWorkbook();
                Ctrl.NameRangesManager.SafeRenameName(workbook, oldName, widget.SchemaName);

                Widgets widgets = GetWidgetsByFileName(context.FilePath);
                Ctrl.DataStorage.SaveWidgetConfigs(context.RunningApp.Document, widgets.RegistryConfigs, true);
                return true;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "UpdateFunctionFromServer", null, true);
            }

            return false;
        }

        /// <summary>
        /// Unlike CleanMissingData, the current ClientKeyToMissingValues map is kept.
        /// </summary>
        public void CleanAccumulatedMissingData()
        {
            LogHelper.Info("CleanAccumulatedMissingData");
            foreach (Widget widget in Values)
            {
                widget.AccumulatedMissingKeys.Clear();
            }
        }

        /// <summary>
        ///     Drop only the accumulated response cache. Deliberately does NOT clear volatile request state
        ///     (RequestDataQueries, NewFunctionClientErrors).
        /// </summary>
        public void InvalidateAccumulatedServerData()
        {
            foreach (Widget widget in Values)
            {
                if (widget is null)
                    continue;
                widget.AccumulatedServerFlatData?.Clear();
                widget.AccumulatedServerMissingData?.Clear();
                widget.AccumulatedMissingKeys?.Clear();
                // The accumulated currency code is reset together with the cached data it applies
                // to.
                widget.AccumulatedCurrencyCode = null;
            }
        }

        /// <summary>
        /// The server version update runs without the captured context. Execution then returns to
        /// the UI context before the reporting currency is read and passed to each widget's reload;
        /// that currency may be null.
        /// </summary>
        public async Task ReloadAccumulatedData(ControlObjects ctrl, ICallContext context)
        {
            LogHelper.Info("ReloadAccumulatedData");
            await ctrl.UI.AddinManager.UpdateServerVersion(context).ConfigureAwait(continueOnCapturedContext: false);
            await ctrl.UI.SynchronizationContext;
            string target = ctrl.AddinManager.GetReportingCurrencyOrNull(context);
            foreach (Widget widget in Values)
            {
                widget.ReloadAccumulatedData(ctrl, target);
            }
        }

        /// <summary>
        /// Delegates to each widget with the supplied ctrl rather than this collection's Ctrl.
        /// </summary>
        public void CleanFileSystemCache(ControlObjects ctrl)
        {
            LogHelper.Info("CleanFileSystemCache");
            foreach (Widget widget in Values)
            {
                widget.CleanFileSystemCache(ctrl);
            }
        }

        /// <summary>
        /// Delegates to each widget in turn; null entries are not skipped.
        /// </summary>
        public void DumpAccumulatedData(ControlObjects ctrl)
        {
            LogHelper.Info("DumpAccumulatedData");
            foreach (Widget widget in Values)
            {
                widget.DumpAccumulatedData(ctrl);
            }
        }
    }
}
