using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using AddinInterfaces.Interfaces;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Models.Widgets
{
    public class WidgetBaseInfo: IWidget
    {

        // From dynamic file
        public const string FunctionNameRangeValueRegex = @"=""widget_\d+_\d+_tt_\d+\.\d+""";
        // From named range, in case we need to parse from the key and not the request time from the widget
        public const string FunctionNameRangeRegex = @"widget_(\d+_\d+)_tt_(\d+)";
        public const string TableNameRangeRegex = @"widget_table_(\d+_\d+)_tt_(\d+)";
        public const string MetricNameRangeRegex = @"widget_metric_(\d+_\d+)_tt_(\d+)";

        private readonly WidgetKind _kind;

        /// <summary>
        /// Most widgets are Functions or NewTables, this is our way of try to avoid change all the places in the add-in where we build from widgets
        /// </summary>
        public LoadInfo LoadInfo { get; private set; }

        public WidgetBaseInfo()
        {
        }

        // We might create this object from the widget json, or from the control excel range\list\control which doesn't hold the type. We should prefer the widget one.
        public WidgetBaseInfo(string filePath, int id, int index, WidgetKind kind)
        {
            this.SchemaId = id;
            this.Index = index;
            this.FilePath = filePath;
            _kind = kind;
            this.InitLoadInfo();
        }

        public WidgetBaseInfo(string filePath, string key, WidgetKind kind)
        {
            // The key is split into schemaId and index only when there is exactly one
            // digits_digits pair; otherwise both stay 0.
            var matches = Regex.Matches(key, @"([0-9]+)_([0-9]+)");
            if (matches.Count == 1)
            {
                this.SchemaId = matches[0].Groups[1].Value.ToIntOrZero();
                this.Index = matches[0].Groups[2].Value.ToIntOrZero();
            }
            _kind = kind;
            this.FilePath = filePath;
            this.InitLoadInfo();
        }

        // Back-compat overload: callers passing flags from the Excel control range / list name still get a stable kind.
        public WidgetBaseInfo(string filePath, int id, int index, bool isFunction, bool isNewTable)
            : this(filePath, id, index, WidgetKindExtensions.FromFlags(isFunction, isNewTable))
        {
        }

        public WidgetBaseInfo(string filePath, string key, bool isFunction, bool isNewTable)
            : this(filePath, key, WidgetKindExtensions.FromFlags(isFunction, isNewTable))
        {
        }

        public static int IdOrZeroFromKey(string key)
        {
            // Results are cached process-wide, including a 0 for keys that fail to parse (those
            // are not added, so they are parsed again each time). The cache grows without bound
            // across distinct keys.
            if (_widgetsRegexResults.TryGetValue(key, out var parsedResult))
            {
                return parsedResult;
            }
            var matches = Regex.Matches(key, @"([0-9]+)_([0-9]+)");
            if (matches.Count == 1)
            {
                int num = matches[0].Groups[1].Value.ToIntOrZero();
                _widgetsRegexResults.TryAdd(key, num);
                return num;
            }
            return 0;
        }

        public static string GetWidgetKeyFromNameRangeFunctionValue(string name)
        {
            var match = Regex.Match(name, FunctionNameRangeRegex);
            // When nothing matches this returns an empty string, not null.
            return match.Groups[1].Value;
        }

        /// <summary>
        /// Parses a widget named range's embedded value, e.g. <c>="widget_metric_11_5_tt_1.2"</c>, so callers can route it without a hardcoded routing table.
        /// The metric prefix is checked first; otherwise the function regex is tried — its <c>(\d+_\d+)</c> group
        /// could also match inside a metric value, which is why metric must be checked first.
        /// </summary>
        /// <returns>The widget kind (Formula/Metric, or Legacy when unrecognized) and, when recognized, the captured widget key (<c>schemaId_index</c>).</returns>
        public static WidgetKind ParseNameRangeValue(string value, out string key)
        {
            key = string.Empty;
            if (string.IsNullOrEmpty(value))
                return WidgetKind.Legacy;
            // Checked before the function regex because "widget_metric_11_5_tt_1" does not match
            // widget_(\d+_\d+) but similar values might; a metric value is never classified as a
            // Formula.
            if (value.IndexOf("widget_metric_", StringComparison.Ordinal) >= 0)
            {
                var metricMatch = Regex.Match(value, MetricNameRangeRegex);
                if (metricMatch.Success)
                {
                    key = metricMatch.Groups[1].Value;
                    return WidgetKind.Metric;
                }
            }
            var functionMatch = Regex.Match(value, FunctionNameRangeRegex);
            if (functionMatch.Success)
            {
                key = functionMatch.Groups[1].Value;
                return WidgetKind.Formula;
            }
            return WidgetKind.Legacy;
        }
        
        public static string GetWidgetTableKeyFromNameRangeFunctionValue(string name)
        {
            var match = Regex.Match(name, TableNameRangeRegex);
            return match.Groups[1].Value;
        }

        private void InitLoadInfo()
        {
            LoadInfo = new LoadInfo { Success = true };
        }

        [JsonIgnore] public virtual WidgetKind Kind => _kind;
        public bool IsFunctionInfo => Kind.IsFunction();
        public bool IsNewTableInfo => Kind.IsTable();
        public int SchemaId { get; }
        public int Index { get; }
        public virtual string SchemaName { get; }

        public string FilePath { get; set; }

        /// <summary>
        /// Virtual so subclasses can supply a different control range name; table widgets have
        /// their own generator.
        /// </summary>
        public virtual string WidgetControlNamedRange => IsNewTableInfo ? GenerateWidgetTableControlNameRange(SchemaId, Index) : GenerateWidgetControlNameRange(SchemaId, Index);

        /// <summary>
        ///  Named range marking the widget's start; table widgets use the table template.
        /// </summary>
        public string StartWidgetNamedRange
        {
            get
            {
                if (IsNewTableInfo)
                {
                    return $"{WidgetTableConstants.NAMED_RANGE_TABLE_TEMPLATE}{SchemaId}_{Index}";
                }
                return $"{WidgetTableConstants.NAMED_RANGE_TEMPLATE}{SchemaId}_{Index}";
            }
        }

        public string EndWidgetNamedRange
        {
            get
            {
                if (IsNewTableInfo)
                {
                    return $"{WidgetTableConstants.END_NAMED_RANGE_TABLE_TEMPLATE}{SchemaId}_{Index}";
                }
                return $"{WidgetTableConstants.END_NAMED_RANGE_TEMPLATE}{SchemaId}_{Index}";
            }
        }

        public static string GenerateWidgetTableControlNameRange(int id, int index)
        {
            return $"{WidgetTableConstants.NEW_CONTROL_TABLE_NAMED_RANGE_TEMPLATE}{id}_{index}";
        }

        public static string GenerateWidgetControlNameRange(int id, int index)
        {
            return $"dr_control_{id}_{index}";
        }

        public static string GenerateWidgetControlNameRange(string key)
        {
            return "dr_control_" + key;
        }

        public static bool IsControlNamedRange(string name)
        {
            // Matching is a case-insensitive substring test, so names like "xdr_control_1_2" also
            // count.
            return name.ContainsAnyNoCase("dr_control_", WidgetTableConstants.NEW_CONTROL_TABLE_NAMED_RANGE_TEMPLATE);
        }

        public static bool IsWidgetNamedRange(string name)
        {
            var newTable = name.ContainsAnyNoCase(WidgetTableConstants.NAMED_RANGE_TEMPLATE, WidgetTableConstants.END_NAMED_RANGE_TEMPLATE, WidgetTableConstants.NAMED_RANGE_TABLE_TEMPLATE, WidgetTableConstants.END_NAMED_RANGE_TABLE_TEMPLATE);
            if (newTable)
                return true;
            return IsControlNamedRange(name);
        }

        public static WidgetBaseInfo TryCreateInfoFromNamedRange(string file, string name)
        {
            if (!IsWidgetNamedRange(name))
                return null;
            // Only the first digits_digits pair is used; the pre-check on the name guarantees that
            // at least one prefix is present.
            var parsedKeys = GetKeyMatches(name);
            if (parsedKeys == null)
                return null;
            var newTable = name.ContainsAnyNoCase(WidgetTableConstants.NEW_CONTROL_TABLE_NAMED_RANGE_TEMPLATE, WidgetTableConstants.NAMED_RANGE_TABLE_TEMPLATE, WidgetTableConstants.END_NAMED_RANGE_TABLE_TEMPLATE);
            // isFunction is always false, so a widget created from a named range is either a table
            // or non-function kind.
            return new WidgetBaseInfo(file, parsedKeys[0].Groups[1].Value.ToIntOrZero(), parsedKeys[0].Groups[2].Value.ToIntOrZero(), false, newTable);
        }

        private static MatchCollection GetKeyMatches(string name)
        {
            var matches = Regex.Matches(name, @"([0-9]+)_([0-9]+)");
            if (matches.Count == 0)
            {
                return null;
            }
            return matches;
        }

        public static string TryGetKeyFromListName(string name)
        {
            if (name.IndexNoCase(WidgetTableConstants.DR_LIST_PREFIX) <= -1)
            {
                return null;
            }
            // Every occurrence of the prefix is removed, in any case, not only a leading one.
            return name.ReplaceCaseInsensitive(WidgetTableConstants.DR_LIST_PREFIX, "");
        }

        public static string TryGetKeyFromNamedRange(string name)
        {
            var matches = GetKeyMatches(name);
            return matches != null ? $"{matches[0].Groups[1].Value}_{matches[0].Groups[2].Value}" : null;
        }

        public string Key => BuildWidgetKey(SchemaId, Index);

        /// <summary>
        /// Cached per instance; the cache rebuilds the moment Kind changes, so it stays exact even when
        /// Kind is overridden.
        /// </summary>
        public string KeyAndType
        {
            get
            {
                var kind = Kind;
                // Recomputed when Kind changes, because Kind is virtual and a subclass may return
                // a different value than _kind.
                if (_keyAndType == null || _keyAndTypeKind != kind)
                {
                    _keyAndType = BuildKeyAndType(Key, kind);
                    _keyAndTypeKind = kind;
                }
                return _keyAndType;
            }
        }

        // One cached "_<kind>" suffix per enum value — kind indexes the array directly.
        private static readonly string[] KindSuffixes =
        {
            "_" + WidgetKind.Legacy, "_" + WidgetKind.Formula, "_" + WidgetKind.Table, "_" + WidgetKind.Metric
        };

        public static string BuildKeyAndType(string key, WidgetKind kind)
        {
            int index = (int)kind;
            return index >= 0 && index < KindSuffixes.Length
                ? key + KindSuffixes[index]
                : $"{key}_{kind}";
        }

        public static string BuildWidgetKey(int schemaId, int index = 0)
        {
            return $"{schemaId}_{index}";
        }

        private static readonly ConcurrentDictionary<string, int> _widgetsRegexResults = new ConcurrentDictionary<string, int>(Environment.ProcessorCount, 128);
        private string _keyAndType;
        private WidgetKind _keyAndTypeKind;
    }

    public class WidgetWrap : WidgetBaseInfo
    {
        public Widget Widget { get; set; }
        public string AggName { get; set; }
        public Microsoft.Office.Interop.Excel.Range Cell { get; set; }
    }
    
    public class WidgetMissingItem
    {
        public Widget Widget { get; set; }
        public string Key { get; set; }
        public bool Table { get; set; }
        public int SchemaId { get; set; }
        /// <summary>Whether a widget control cell (dr_control_*) was found for this schemaId in the workbook.</summary>
        public bool HasControlNamedRange { get; set; }
        public override string ToString()
        {
            var tableText = Table ? "Table " : "";
            // The display falls back to the key when there is no widget or no control cell, so
            // Widget.Schema is only read when both exist.
            if (Widget == null || !HasControlNamedRange)
                return $"{tableText}{Key} (Missing)";
            return $"{tableText}{Widget.Schema.Name} ({Widget.Schema.Id})";
        }
    }
}
