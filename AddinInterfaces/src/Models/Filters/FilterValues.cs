/*
 * Holds one filter's selected values and turns them into display strings, query values and API
 * dictionaries. The selection constructor and ReInit set Filter and Values and then call
 * MapValues. MapValues fixes the date display format and builds the display-to-original lookup
 * that GetOriginalValue and GetValuesForQuery read. The other constructors skip MapValues, so
 * their lookup stays empty. The display and query conversions switch on Filter.DataType, so Filter
 * must be set before values are shown or mapped. A single value starting with '{' is treated as a
 * JSON object filter rather than a list of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions.FeatureFlags;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public class FilterValues : ICacheable
    {

        public Widget Widget { get; set; }

        public List<string> AllCachedValues { get; set; }

        private bool _listOnly;

        public bool ListOnly
        {
            // Once the filter itself is marked new list-only, the stored flag cannot turn this
            // off. Reading needs Filter to be set; the setter ignores Filter, so the selection
            // constructor can assign the flag before Filter.
            get { return _listOnly || Filter.IsNewListOnly; }
            set { _listOnly = value; }
        }
        public bool IncludeNullValues { get; set; }

        /// <summary>
        /// Keyed by each value's display string and holding the stored value; replaced wholesale by
        /// MapValues, so it reflects Values only as of the last mapping.
        /// </summary>
        private Dictionary<string, string> _displayToOrigValues { get; set; } = new Dictionary<string, string>();

        public FilterValues(GlobalFilter filter, object value)
        {
            // Wraps one value as both the selection and the cached values, sharing one list
            // instance; a null value throws on ToString, and no mapping is built.
            Filter = filter;
            List<string> list = new List<string>() { value.ToString() };
            Values = list;
            AllCachedValues = list;
        }

        // For selecting all values
        public FilterValues(FilterBase filter)
        {
            Filter = filter;
            // Values and AllCachedValues point at one list, so clearing either empties both.
            Values = AllCachedValues = new List<string>();
        }

        // For retrieving all function filter values
        public FilterValues(Widget widget, FunctionFilter filter)
        {
            Widget = widget;
            Filter = filter;
            // Same shared empty list as above; MapValues is not run, so the lookup stays empty.
            Values = AllCachedValues = new List<string>();
        }

        // User Selection
        public FilterValues(Widget widget, FilterBase filter, List<string> values, FilterValues allValues, List<string> allCachedValues, bool listOnly, bool includeNullValues, bool? createdFromSplit = null, bool isExcluded = false, bool isRestrictValues = false)
        {
            // Filter and Values must both be assigned before MapValues below, because mapping
            // reads the data type and iterates the values; a null values argument leaves an empty
            // selection.
            ListOnly = listOnly;
            Widget = widget;
            Filter = filter;
            FilterWithValues = allValues;
            AllCachedValues = allCachedValues;
            IncludeNullValues = includeNullValues;
            Values = new List<string>();
            // Incoming values are HTML-decoded before storage, so the map and the query values
            // work on decoded text.
            values?.ForEach(v => Values.Add(v.HtmlDecode()));
            MapValues();
            CreatedFromSplit = createdFromSplit;
            IsExcluded = isExcluded;
            IsRestrictValues = isRestrictValues;
        }

        public void UpdateSchema(FilterBase filter)
        {
            Filter = filter;
        }

        public void ReInit(FilterValues other)
        {
            // Copies references, not lists: Values and AllCachedValues become the other instance's
            // lists, so later in-place changes show in both. CreatedFromSplit is get-only and
            // keeps its own value, and reading other.ListOnly needs other.Filter to be set.
            Widget = other.Widget;
            Filter = other.Filter;
            FilterWithValues = other.FilterWithValues;
            Values = other.Values;
            ListOnly = other.ListOnly;
            IncludeNullValues = other.IncludeNullValues;
            AllCachedValues = other.AllCachedValues;
            IsExcluded = other.IsExcluded;
            IsRestrictValues = other.IsRestrictValues;
            // Rebuilds the lookup and the date format for the copied filter and values.
            MapValues();
        }

        public bool HasDiff(FilterValues other)
        {
            // Filters must be the same instance, not just share an id. A missing IsExcluded counts
            // as false and a missing IsRestrictValues as true. When both sides count as all
            // selected they are equal whatever their values; otherwise values are compared in
            // order, so [a, b] and [b, a] differ.
            if (!ReferenceEquals(other.Filter, Filter)) return true;

            if (other.ListOnly != ListOnly) return true;
            if (other.IncludeNullValues != IncludeNullValues) return true;
            if (other.IsExcluded.GetValueOrDefault() != IsExcluded.GetValueOrDefault()) return true;
            if ((other.IsRestrictValues ?? true) != (IsRestrictValues ?? true)) return true;
            if (other.IsAllSelected && IsAllSelected) return false;

            return !other.Values.SequenceEqual(Values);
        }

        /// <summary>
        /// List&lt;string&gt; does not override GetHashCode, so the last part follows the Values
        /// list instance rather than its contents.
        /// </summary>
        public string CacheKey => $"{Filter.Id}_global_{Filter.IsGlobal}_{Values.GetHashCode()}";

        [DataMember]
        public FilterBase Filter { get; private set; }

        // holds the option values to choose
        public FilterValues FilterWithValues { get; private set; }

        // holds the selected values to filter by.
        public List<string> Values { get; private set; }

        public bool IsValuesContainsJobject()
        {
            // True only for exactly one non-blank value whose first non-space character is '{';
            // the whitespace check guarantees trimmed is not empty when it is indexed.
            if (Values?.Count != 1) return false;
            if (string.IsNullOrWhiteSpace(Values[0])) return false;
            string trimmed = Values[0].TrimStart();
            return trimmed[0] == '{';
        }

        public Dictionary<string, object> GetObjectFilterForApi()
        {
            // Returns an empty dictionary when the value is not JSON-like or fails to parse, so
            // callers never see a parse exception.
            if (!IsValuesContainsJobject())
            {
                return new Dictionary<string, object>();
            }

            try
            {
                JObject obj = JObject.Parse(Values[0]);
                return ConvertJObjectToDictionary(obj);
            }
            catch
            {
                return new Dictionary<string, object>();
            }
        }


        /// <summary>
        /// Recursively turns a JSON object into plain dictionaries and lists, e.g.
        /// {"a":[1,{"b":null}]} becomes a → [1, {b → null}], with 1 held as a long.
        /// </summary>
        private static Dictionary<string, object> ConvertJObjectToDictionary(JObject jObj)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            foreach (JProperty prop in jObj.Properties())
            {
                dict[prop.Name] = ConvertJToken(prop.Value);
            }

            return dict;
        }

        private static object ConvertJToken(JToken token)
        {
            // Objects recurse into dictionaries, arrays into a List<object> of converted items,
            // JSON null into null, and any other token into its underlying CLR value.
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ConvertJObjectToDictionary((JObject)token);

                case JTokenType.Array:
                    return token.Select(ConvertJToken).ToList();

                case JTokenType.Null:
                    return null;

                default:
                    return ((JValue)token).Value;
            }
        }

        public bool IsAllSelected
        {
            get
            {
                // A JSON selection is never all, and an empty or null selection always is.
                // Otherwise it is all only when it holds as many values as the option set; only
                // the counts are compared, not the contents.
                if (IsValuesContainsJobject()) return false;
                if (Values.IsNullOrEmpty()) return true;
                if (FilterWithValues == null) return false;
                return Values.Count == FilterWithValues.Values.Count;
            }
        }

        /// <summary>
        /// Date values use the format cached by the last MapValues call; before any mapping that
        /// format is null.
        /// </summary>
        public List<string> DisplayValues => Values.Select(v => ToDisplayValue(v)).ToList();

        /// <summary>
        /// Dates go through the Excel string conversion instead of the cached display format.
        /// </summary>
        public List<string> DisplayValuesAsExcelDate => Values.Select(v => ToDisplayValue(v, true)).ToList();

        // Date display-format helpers.
        // Null unless the flag is on, the filter is a date filter, and the configured
        // format string maps every distinct value to a unique display string (collision guard).

        private string ResolveDateDisplayFormat()
        {
            if (Filter == null) return null;
            if (Filter.DataType != Talvezo.DotNet.Models.DataType.Date) return null;
            if (!FilterFeatureFlags.IsDateDisplayFieldFormatEnabled) return null;

            string fmt = Filter.DisplayDateFormat;
            if (fmt.IsNullOrWhiteSpace()) return null;
            // With nothing selected there is nothing to collide, so the format is kept. Otherwise
            // each value is formatted in turn; e.g. two values on the same day with different
            // times under a day-only format give the same string, and the whole filter drops the
            // format.
            if (Values.IsNullOrEmpty()) return fmt;

            // Collision guard: if the format collapses distinct values
            // onto the same visible string, fall back to ISO for this filter.
            var seen = new HashSet<string>();
            foreach (string v in Values)
            {
                if (!seen.Add(DataProcessingExtensions.ToStringDateTimeValueOrDefault(v, fmt)))
                {
                    LogHelper.Warn($"Filter {Filter.Id}: date format '{fmt}' maps distinct values onto " +
                                   $"the same display string - falling back to ISO for this filter.");
                    return null;
                }
            }
            return fmt;
        }

        public string ToDisplayValue(object val, bool dateAsExcel = false)
        {
            // String filters and any type not listed fall through to the generic conversion.
            // Number values use the long conversion and Decimal values the decimal one.
            if (Filter.DataType == Talvezo.DotNet.Models.DataType.Date)
            {
                if (dateAsExcel)
                    return DataProcessingExtensions.ToExcelStringDateTimeValueOrDefault(val);
                return DataProcessingExtensions.ToStringDateTimeValueOrDefault(val, _dateDisplayFormat);
            }
            if (Filter.DataType == Talvezo.DotNet.Models.DataType.Decimal)
            {
                return DataProcessingExtensions.ToStringDecimalValueOrDefault(val);
            }
            if (Filter.DataType == Talvezo.DotNet.Models.DataType.Bool)
            {
                return DataProcessingExtensions.ToBoolValueOrNull(val);
            }
            if (Filter.DataType == Talvezo.DotNet.Models.DataType.Number)
            {
                return DataProcessingExtensions.ToStringLongValueOrDefault(val);
            }
            return DataProcessingExtensions.ToStringValueOrDefaultInvalid(val);
        }

        private void MapValues()
        {
            // Only Date and String filters get entries, both keyed through the date conversion
            // with the cached format. For other types the map stays empty and GetOriginalValue
            // returns null.
            _displayToOrigValues = new Dictionary<string, string>();

            // Resolve once so collisions (and a flag flip) produce display values consistent with the map.
            _dateDisplayFormat = ResolveDateDisplayFormat();

            foreach (string val in Values)
            {
                try
                {
                    if (Filter.DataType == Talvezo.DotNet.Models.DataType.Date || Filter.DataType == Talvezo.DotNet.Models.DataType.String)
                    {
                        // Two values with the same key make Add throw; the exception is logged,
                        // the first mapping is kept, and the remaining values are still mapped.
                        _displayToOrigValues.Add(DataProcessingExtensions.ToStringDateTimeValueOrDefault(val, _dateDisplayFormat), val);
                    }
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError($"MapValues {Filter.DataType}, val={val}");
                }
            }
        }

        public string CreateDisplayString(bool displayAsExcelDate = false)
        {
            // An empty selection shows the shared all-values label; otherwise the display values
            // are joined with the library's multi-value separator.
            if (Values.IsNullOrEmpty())
            {
                return AddinInterfaces.Models.Filters.Filter.FILTER_ALL;
            }

            if (displayAsExcelDate)
            {
                return string.Join(DataProcessingExtensions.MultiValueSeparator, DisplayValuesAsExcelDate);
            }
            return string.Join(DataProcessingExtensions.MultiValueSeparator, DisplayValues);
        }

        public bool HasValue(object value)
        {
            // First compares both sides through the same generic conversion. If that fails, it
            // compares each stored value against the candidate's typed display form, so a raw
            // value can still match a stored display string.
            var compare = Values.Any(v => DataProcessingExtensions.ToStringValueOrDefaultInvalid(v) == DataProcessingExtensions.ToStringValueOrDefaultInvalid(value));
            if (!compare)
            {
                compare = Values.Any(v => DataProcessingExtensions.ToStringValueOrDefaultInvalid(v) == ToDisplayValue(value));
            }
            return compare;
        }

        public string GetOriginalValue(string displayValue)
        {
            // Returns null when the display string was never mapped, including every value of a
            // filter that is neither Date nor String.
            if (!_displayToOrigValues.ContainsKey(displayValue))
            {
                return null;
            }

            return _displayToOrigValues[displayValue];
        }

        public List<object> GetValuesForQuery()
        {
            List<object> retValues = new List<object>();
            // Bool values become booleans, and Number as well as Decimal values become decimals.
            // String and Date values are looked up as display keys in the map before conversion,
            // and any other type is sent as strings.
            if (Filter.DataType == Talvezo.DotNet.Models.DataType.Bool)
            {
                retValues = Values.Select(s => (object)s.ToBoolFromString()).ToList();
            }
            else if (Filter.DataType == Talvezo.DotNet.Models.DataType.Decimal || Filter.DataType == Talvezo.DotNet.Models.DataType.Number)
            {
                retValues = Values.Select(s => (object)s.ToDecimalFromString()).ToList();
            }
            else if (Filter.DataType == Talvezo.DotNet.Models.DataType.String || Filter.DataType == Talvezo.DotNet.Models.DataType.Date)
            {
                retValues = Values.Select(f =>
                {
                    string orig = GetOriginalValue(f);
                    if (orig != null)
                    {
                        // A blank or string original is sent as is; any other original is sent as a
                        // long, or zero when it does not parse.
                        return orig.IsBlankOrNull() || Filter.DataType == Talvezo.DotNet.Models.DataType.String ? (object)orig : (object)orig.ToLongOrZero();
                    }
                    // Values with no mapping are sent as is for string filters, otherwise as a
                    // long, or zero when they do not parse.
                    return Filter.DataType == Talvezo.DotNet.Models.DataType.String ? (object)f : (object)f.ToLongOrZero();
                }).ToList();
            }
            else
            {
                retValues = Values.Select(f => (object)f.ToString()).ToList();
            }
            return retValues;
        }

        public string SafeNameOrNull => Filter?.Name;

        public static int MAX_SELECTED_ITEMS = 1000;
        public bool? CreatedFromSplit { get; }

        public bool? IsExcluded { get; private set; }
        public bool? IsRestrictValues { get; private set; }

        // display format resolved when the values are mapped
        private string _dateDisplayFormat;

        public void SortValues()
        {
            // Sorts the selection in place using the filter's sort setting and data type; the
            // comparer also receives the list itself. Nothing happens without a filter, and the
            // display map needs no rebuild because it is keyed by value, not position.
            if (Filter != null)
            {
                Values?.Sort(new StringValueSort(Filter.Sorting, Filter.DataType, Values));
            }
        }
    }
}
