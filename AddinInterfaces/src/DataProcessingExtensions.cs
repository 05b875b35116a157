/*
 * Turns JSON results from the service into DataTables and normalized cell values. The string
 * helpers share one scheme: null becomes the "[null]" marker, whitespace becomes "[blank]", and an
 * existing marker passes through unchanged. For drill-down, ToDataTableForDrillDown builds columns
 * from the axes plus a Dr_Value column, then PopulateDataTable writes one row per JSON object.
 * ToDataTableAndUniqueValuesTableNew deserializes table-mode widget JSON, links each field to its
 * schema axis, and orders the non-pivot fields before the sorted pivot fields. The markers and
 * separators are public static fields rather than constants, so assigning one changes it for every
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using AddinInterfaces.Functions;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Newtonsoft.Json.Linq;
using XlConsolidationFunction = Microsoft.Office.Interop.Excel.XlConsolidationFunction;
using NumberUtils = Talvezo.DotNet.Utils.Extensions.NumberUtils;
using StringUtils = Talvezo.DotNet.Utils.Extensions.StringUtils;
using DateUtils = Talvezo.DotNet.Utils.Date.DateUtils;
using Talvezo.DotNet.Utils.Json;

namespace AddinInterfaces
{
    public static class DataProcessingExtensions
    {
        /// <summary>
        /// Marker strings that stand for whitespace-only and null values; the Is*String checks
        /// compare against them exactly and case-sensitively.
        /// </summary>
        public static string Blank = "[blank]";
        public static string Null = "[null]";
        /// <summary>
        /// Written into non-numeric columns for axes a row lacks; IsDrTotalStr matches it, or the
        /// older "[DrTotal]" form, case-insensitively.
        /// </summary>
        public static string DrAllValues = "*";
        public static string DrTotalOld = "[DrTotal]";
        /// <summary>
        /// String and int forms of the numeric total sentinel must stay equal: IsDrTotalValue
        /// compares the string, while PopulateDataTable writes the int into numeric and date
        /// columns.
        /// </summary>
        public static string DrTotalNumberStr = "-987654311";
        public static int DrTotalNumber = -987654311;
        public static string MultiValueSeparator = ",";
        public static string Dr_Value = "Dr_Value";
        public static string DefaultAgg = "DEFAULT";

        public static char ParamsSplit = '|';
        public static string ParamsJoin = "_";
        /// <summary>
        /// en-US with user overrides disabled, so decimal parsing expects '.' as the separator
        /// whatever the machine's regional settings.
        /// </summary>
        public static CultureInfo _cultureInfo = new CultureInfo("en-US", false);

        private const string IsoDateFormat = "yyyy-MM-dd";


        public static bool ConvertDatesToExcelDate = true;

        public static bool IsDrTotalStr(this string val)
        {
            return StringUtils.CmpNoCase(DrAllValues, val) || StringUtils.CmpNoCase(DrTotalOld, val);
        }

        /// <summary>
        /// Null or whitespace is never a total; otherwise it matches "*", "[DrTotal]" (any case) or
        /// exactly "-987654311".
        /// </summary>
        public static bool IsDrTotalValue(this string val)
        {
            if (StringUtils.IsNullOrWhiteSpace(val))
            {
                return false;
            }

            return IsDrTotalStr(val) || DrTotalNumberStr == val;
        }

        /// <summary>
        /// Returns "[null]" when the property, its value or a JSON null is present, and "[blank]"
        /// when the text is whitespace; e.g. a value of "  " gives "[blank]".
        /// </summary>
        public static string ToStringValueOrDefaultInvalid(this JProperty o)
        {
            return o?.Value == null ? Null : o.Value.Type == JTokenType.Null ? Null : o.Value.ToString() switch
            {
                var s when !s.IsNullOrWhiteSpace() => s,
                _ => Blank
            };
        }

        /// <summary>
        /// Same mapping for any object, with DBNull also treated as null.
        /// </summary>
        public static string ToStringValueOrDefaultInvalid(this object o)
        {
            return o == null || o == DBNull.Value ? Null : o.ToString() switch
            {
                var s when !s.IsNullOrWhiteSpace() => s,
                _ => Blank
            };
        }


        /// <summary>
        /// Return type mixes strings and decimals: null gives "[null]", markers and whitespace come
        /// back as marker strings, other text is parsed as an en-US decimal, e.g. "1.5" gives 1.5m.
        /// </summary>
        public static object ToDecimalFromString(this string str)
        {
            return str == null ? Null : str.IsBlankOrNull() ? str : str switch
            {
                var s when !s.IsNullOrWhiteSpace() => NumberUtils.ToDecimalOrZero(s, _cultureInfo),
                _ => Blank
            };
        }

        /// <summary>
        /// Same pattern as ToDecimalFromString, but non-blank text goes through ToBool.
        /// </summary>
        public static object ToBoolFromString(this string str)
        {
            return str == null ? Null : str.IsBlankOrNull() ? str : str switch
            {
                var s when !s.IsNullOrWhiteSpace() => s.ToBool(),
                _ => Blank
            };
        }

        /// <summary>
        /// Reads the value as a Unix timestamp and formats the UTC date. A custom format is tried
        /// only when its trimmed length exceeds one character, so single-letter standard specifiers
        /// like "d" fall through to yyyy-MM-dd.
        /// </summary>
        public static string ToStringDateTimeValueOrDefault(this object o, string dateFormat = null)
        {
            //epoch to date
            if (o == null)
            {
                return Null;
            }

            var s = o.ToString();
            if (s.IsBlankOrNull())
            {
                return s;
            }

            if (s.IsNullOrWhiteSpace())
            {
                return Blank;
            }

            var date = DateUtils.UnixTimestampToUtcDateTime(NumberUtils.ToLongOrZero(s));
            if (!dateFormat.IsNullOrWhiteSpace() && dateFormat.Trim().Length > 1)
            {
                try
                {
                    return date.ToString(dateFormat, CultureInfo.InvariantCulture);
                }
                catch (FormatException e)
                {
                    // Line breaks are flattened so the logged format stays on one line; after
                    // logging, execution falls through to the ISO format.
                    var format = dateFormat.Replace("\r", " ").Replace("\n", " ");
                    LogHelper.Debug($"ToStringDateTimeValueOrDefault bad field format '{format}': {e.GetType().Name}");
                }
            }

            return date.ToString(IsoDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Produces the OLE Automation date number Excel stores, e.g. 1970-01-01 gives "25569". The
        /// double is printed with the current culture.
        /// </summary>
        public static string ToExcelStringDateTimeValueOrDefault(this object o)
        {
            return o == null ? Null : o.ToString() switch
            {
                var s when s.IsBlankOrNull() => s,
                var s when !s.IsNullOrWhiteSpace() => NumberUtils.ToLongOrZero(s) switch
                {
                    var seconds => DateUtils.UnixTimestampToUtcDateTime(seconds).ToOADate().ToString()
                },
                _ => Blank
            };
        }


        public static string ToStringLongValueOrDefault(this object o)
        {
            return o == null ? Null : o.ToString() switch
            {
                var s when s.IsBlankOrNull() => s,
                var s when !s.IsNullOrWhiteSpace() => NumberUtils.ToLongOrZero(s).ToString(),
                _ => Blank
            };
        }

        /// <summary>
        /// Parsing uses en-US, but the printed decimal follows the current thread culture.
        /// </summary>
        public static string ToStringDecimalValueOrDefault(this object o)
        {
            return o == null ? Null : o.ToString() switch
            {
                var s when s.IsBlankOrNull() => s,
                var s when !s.IsNullOrWhiteSpace() => NumberUtils.ToDecimalOrZero(s, _cultureInfo).ToString(),
                _ => Blank
            };
        }

        /// <summary>
        /// Case-insensitive "true"/"1" and "false"/"0" map to the StringUtils constants. Any other
        /// text returns a real null, not the "[null]" marker, so callers can tell an unparsable
        /// value apart from a null one.
        /// </summary>
        public static string ToBoolValueOrNull(this object o)
        {
            if (o == null)
            {
                return Null;
            }

            var s = o.ToString();
            if (s.IsBlankOrNull())
            {
                return s;
            }

            switch (s.ToLower())
            {
                case "true":
                case "1":
                    return StringUtils.True;
                case "false":
                case "0":
                    return StringUtils.False;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the empty string maps to "[blank]"; whitespace is returned unchanged, unlike the
        /// object-based helpers.
        /// </summary>
        public static string ToStringValueOrDefault(this string str)
        {
            return str switch
            {
                null => Null,
                var blank when blank == string.Empty => Blank,
                _ => str
            };
        }

        public static bool IsBlankOrNull(this string str)
        {
            return str.IsBlankString() || str.IsNullString();
        }

        public static bool IsBlankString(this string str)
        {
            return str switch
            {
                null => false,
                var blank when blank == Blank => true,
                _ => false
            };
        }

        public static bool IsNullString(this string str)
        {
            return str switch
            {
                null => false,
                var nul when nul == Null => true,
                _ => false
            };
        }

        /// <summary>
        /// Every generated table also gets a string dr_file_name column.
        /// </summary>
        private static void AddServiceColumns(DataTable dataTable)
        {
            dataTable.AddColumnIfNotExists("dr_file_name", typeof(string));
        }

        /// <summary>
        /// Column types come from each axis's ToType; the service columns are added after the axis
        /// columns.
        /// </summary>
        private static DataTable CreateColumns(List<Axis> axises)
        {
            var dataTable = new DataTable();

            axises.ForEach(f =>
            {
                dataTable.AddColumnIfNotExists(f.Name, f.ToType());
            });

            AddServiceColumns(dataTable);

            return dataTable;
        }

        /// <summary>
        /// Passes null for the axis list, so PopulateDataTable writes no total sentinels; absent
        /// properties stay DBNull.
        /// </summary>
        public static DataTable ToDataTableForDrillDown(ICallContext context,
            IEnumerable<JToken> jtokenList,
            List<Axis> axis,
            string valuesColumnName,
            string valuesColumnType,
            string valuesColumnAggregator)
        {
            LogHelper.Info("Create columns");
            var dataTable = CreateColumns(axis);
            dataTable.AddColumnIfNotExists(Dr_Value, valuesColumnType.ToType());

            PopulateDataTable(context, jtokenList, dataTable, valuesColumnName, valuesColumnAggregator, null);

            return dataTable;
        }

        /// <summary>
        /// Joins array items as decoded text with ", " (note the space, unlike
        /// MultiValueSeparator). On any conversion error it logs and returns an empty string.
        /// </summary>
        private static string ToArrayString(JProperty jProp)
        {
            try
            {
                var list = jProp.Value.ToObject<List<string>>();
                return string.Join(", ", list.Select(k => k.HtmlDecode()));
            }
            catch (Exception e)
            {
                e.LogExceptionError("ToArrayString");
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds one row per JSON object. Properties whose decoded names match no column are
        /// skipped. Axes the object lacks get total sentinels, and the row is then added.
        /// Cancellation is checked before each row; on cancel it returns with earlier rows kept and
        /// the current row not added.
        /// </summary>
        private static void PopulateDataTable(ICallContext context, IEnumerable<JToken> jtokenList,
            DataTable dataTable, string valuesColumnName, string valuesColumnAggregator, List<Axis> allAxises)
        {
            LogHelper.Info("Start PopulateDataTable");

            var isValueColumnExist = !StringUtils.IsNullOrWhiteSpace(valuesColumnName);

            var aggregatorsToRestart = new List<Axis>(allAxises.IsNullOrEmpty() ? 0 : allAxises.Count);

            var hasValueColumn = dataTable.Columns[Dr_Value] != null;

            // Resolved once; only the xlCount case changes how Dr_Value is filled.
            var aggregatorType = ToConsolidationFunction(valuesColumnAggregator);

            var testIndex = 0;
            foreach (var jtoken in jtokenList)
            {
                var dataRow = dataTable.NewRow();
                // Each row starts with all axes as candidates; matched properties remove them, and
                // the leftovers receive sentinels below.
                if (!allAxises.IsNullOrEmpty())
                {
                    aggregatorsToRestart.AddRange(allAxises);
                }

                // Yields to the UI every 1000 rows (the 1000th, 2000th…) to keep Excel responsive
                // during large loads.
                if ((++testIndex % 1000) == 0)
                {
                    context.UI.DoEvents();
                }

                if (context.Cts.IsCancellationRequested)
                {
                    return;
                }

                foreach (var token in jtoken)
                {
                    if (!(token is JProperty jProp))
                    {
                        continue;
                    }

                    // Names are HTML-decoded before the lookup so that encoded JSON names match
                    // the column names.
                    var columnName = WebUtility.HtmlDecode(jProp.Name);

                    try
                    {
                        var column = dataRow.Table.Columns[columnName];

                        if (column == null)
                        {
                            continue;
                        }

                        // An axis counts as present once its column is found, even if the value is
                        // null.
                        aggregatorsToRestart.RemoveAll(b => b.Name == columnName);

                        // This branch handles ordinary properties when a values column is named.
                        // The else branch handles the values column itself, or every property when
                        // no values column is named.
                        if (isValueColumnExist && valuesColumnName != columnName)
                        {
                            // String columns keep nulls and whitespace as "[null]"/"[blank]"
                            // marker text instead of DBNull.
                            if (column.DataType == typeof(string))
                            {
                                dataRow[columnName] = jProp.Value.Type == JTokenType.String ||
                                                      jProp.Value.Type == JTokenType.Null
                                    ? WebUtility.HtmlDecode(jProp.ToStringValueOrDefaultInvalid())
                                    : jProp.Value.Type == JTokenType.Array
                                        ? ToArrayString(jProp)
                                        : jProp.Value;
                            }
                            else
                            {
                                // Non-string columns get DBNull for any JSON string, even a
                                // numeric-looking one, so marker text never reaches a typed
                                // column.
                                if (jProp.Value.Type == JTokenType.String ||
                                    jProp.Value.Type == JTokenType.Null)
                                {
                                    dataRow[columnName] = DBNull.Value;
                                }
                                else if (jProp.Value.Type == JTokenType.Array)
                                {
                                    dataRow[columnName] = ToArrayString(jProp);
                                }
                                else
                                {
                                    dataRow[columnName] = jProp.Value;
                                }
                            }
                        }
                        else
                        {
                            if (jProp.Value.Type == JTokenType.String)
                            {
                                dataRow[columnName] =
                                    WebUtility.HtmlDecode(jProp.ToStringValueOrDefaultInvalid());
                            }
                            else if (jProp.Value.Type == JTokenType.Array)
                            {
                                dataRow[columnName] = ToArrayString(jProp);
                            }
                            else if (jProp.Value.Type == JTokenType.Null)
                            {
                                dataRow[columnName] = DBNull.Value;
                            }
                            else
                            {
                                dataRow[columnName] = jProp.Value;
                            }

                            try
                            {
                                // For count aggregations each row contributes 1; otherwise
                                // Dr_Value copies the cell just written. When no values column is
                                // named, each matched property passes here, so Dr_Value ends up
                                // holding the last one.
                                if (hasValueColumn)
                                {
                                    if (aggregatorType == XlConsolidationFunction.xlCount)
                                    {
                                        dataRow[Dr_Value] = 1;
                                    }
                                    else
                                    {
                                        dataRow[Dr_Value] = dataRow[columnName];
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                e.LogExceptionWarn("Setting aggregator type");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        dataRow[columnName] = DBNull.Value;
                    }
                }

                // E.g. a row missing a string "Region" axis gets "*", while one missing an int
                // "Year" axis gets -987654311.
                aggregatorsToRestart.ForEach(agg =>
                {
                    if (agg.DataType == DataType.TypeInt || agg.DataType == DataType.TypeDate ||
                        agg.DataType == DataType.TypeDecimal || agg.DataType == DataType.TypeFloat
                    )
                        dataRow[agg.Name] = DrTotalNumber;
                    else
                        dataRow[agg.Name] = DrAllValues;
                });


                dataTable.Rows.Add(dataRow);
                // Cleared so that the next row's candidate list starts from the full axis set
                // again.
                aggregatorsToRestart.Clear();
            }

            LogHelper.Info("End PopulateDataTable");
        }

        /// <summary>
        /// Whitespace or "[]" content yields an empty result. If deserialization gives null, no
        /// field processing runs, but the values object is still attached to the schema.
        /// </summary>
        public static WidgetProcessedData ToDataTableAndUniqueValuesTableNew(ICallContext context, string content,
            WidgetSchema schema, Val valueObject)
        {
            if (StringUtils.IsNullOrWhiteSpace(content) || content == "[]")
            {
                return WidgetProcessedData.CreateEmpty();
            }

            LogHelper.Info("Building widget from JSON, for table mode.");
            var result = new WidgetProcessedData();
            result.WidgetDataForTable = JsonUtils.Deserialize<WidgetDataForTable>(content);

            result.WidgetDataForTable?.DoDecode();
            if (result.WidgetDataForTable != null)
            {
                var isTableToNewTabAi = context.UI.AddinManager.HasFeatureFlag("ai_table_to_new_tab");
                // SQL-query mode requires both the feature flag and a non-empty query on the
                // schema.
                var isSqlQuery = isTableToNewTabAi && !schema.SqlQuery.IsNullOrWhiteSpace();
                result.WidgetDataForTable.IsSqlQuery = isSqlQuery;
                result.WidgetDataForTable.Fields.FixDRValueField();

                if (isSqlQuery)
                {
                    result.WidgetDataForTable.Fields.FixSqlCalculatedField();
                }


                result.WidgetDataForTable.ExTableId = schema.Id;

                foreach (var field in result.WidgetDataForTable.Fields)
                {
                    field.SchemaAxis = schema.GetFunctionField(field);
                    if (field.SchemaAxis == null)
                    {
                        LogHelper.Error($"Can't find axis id={field.Field}, name={field.Name} in widget={schema.Id}");
                    }

                    field.ExTableId = schema.Id;
                    // Date pivot fields carry their value as a timestamp, which is parsed into
                    // ValueTs for later sorting and formatting.
                    if (field.SchemaAxis != null && field.SchemaAxis.DataType == DataType.TypeDate && field.IsPivot)
                    {
                        field.ValueTs = NumberUtils.ToLongOrZero(field.Value.ToString());
                    }
                }

                // Non-pivot fields keep their original order and come first; pivot fields are
                // appended after them.
                result.WidgetDataForTable.OrderedFields.AddRange(result.WidgetDataForTable.Fields
                    .Where(a => a.IsPivot == false));


                var pivotFields = result.WidgetDataForTable.Fields.Where(a => a.IsPivot).ToList();


                if (!pivotFields.IsNullOrEmpty())
                {
                    // The first pivot field's sorting orders all pivot fields. Sort entries are
                    // first filtered against the pivot fields' DisplayFormat values.
                    var sorting = pivotFields[0].Sorting;
                    if (sorting != null)
                    {
                        sorting.FilterNonExisting(pivotFields.Select(k => k.DisplayFormat).ToList());
                        pivotFields.Sort(new WidgetTableFieldSort(sorting, pivotFields[0].DataType,
                            pivotFields[0].Sorting.Values));
                    }

                    result.WidgetDataForTable.OrderedFields.AddRange(pivotFields);
                }

                // Column indexes are assigned only after the final order is set, so they match the
                // ordered positions.
                result.WidgetDataForTable.OrderedFields.SetColIndexes();
                context.UI.DoEvents();
            }

            if (schema.Values != null)
            {
                schema.SetValuesObject(valueObject);
            }

            return result;
        }

        /// <summary>
        /// Case-insensitive mapping: COUNT and COUNT_UNIQUE both become xlCount; any other text,
        /// null or empty falls back to xlSum, e.g. "MAX" gives xlSum.
        /// </summary>
        public static XlConsolidationFunction ToConsolidationFunction(string aggregator)
        {
            if (!aggregator.IsNullOrWhiteSpace())
            {
                if (aggregator.CmpNoCase("COUNT") || aggregator.CmpNoCase("COUNT_UNIQUE"))
                    return XlConsolidationFunction.xlCount;
                if (aggregator.CmpNoCase("SUM"))
                    return XlConsolidationFunction.xlSum;
                if (aggregator.CmpNoCase("AVERAGE"))
                    return XlConsolidationFunction.xlAverage;
            }

            return XlConsolidationFunction.xlSum;
        }

        /// <summary>
        /// Delegates to the processing implementation chosen from the add-in manager.
        /// </summary>
        public static WidgetProcessedData BuildFunctionData(ICallContext context, Widget function,
            FunctionDataResponse response, Dictionary<string, string> keyToAddress)
        {
            return FunctionsDataProcessingProvider.GetFunctionsDataProcessing(context.UI.AddinManager)
                .BuildFunctionData(function, response, keyToAddress);
        }

        /// <summary>
        /// Arrays become one string joined with ","; optionally JSON nulls are dropped first.
        /// Strings are HTML-decoded, and other values return unchanged, e.g. ["a&amp;amp;b", 2]
        /// gives "a&amp;b,2".
        /// </summary>
        public static object ToNormalizedValue(this object val, bool excludeArrayNullValues = false)
        {
            if (val == null)
            {
                return null;
            }

            if (val is JArray arrayObj)
            {
                if (excludeArrayNullValues)
                {
                    return string.Join(MultiValueSeparator, arrayObj.Values()
                        .Where(m => m.Type != JTokenType.Null).Select(k => k.ToString().HtmlDecode()));
                }

                return string.Join(MultiValueSeparator,
                    arrayObj.Values().Select(k => k == null ? null: k.ToString().HtmlDecode()));
            }

            if (val is string sval)
            {
                return sval.HtmlDecode();
            }

            return val;
        }

        /// <summary>
        /// E.g. ["x","y"] with no aggregation gives "x_y_DEFAULT"; an empty array gives "_DEFAULT".
        /// </summary>
        public static string MakeKey(string[] arr, string aggType = null)
        {
            aggType ??= DefaultAgg;
            return string.Join(ParamsJoin, arr) + ParamsJoin + aggType;
        }

        /// <summary>
        /// E.g. [1, "a"] gives "1_a".
        /// </summary>
        public static string MakeVal(object[] arr)
        {
            return string.Join(ParamsJoin, arr.Select(a => a.ToString())) ?? "";
        }
    }
}
