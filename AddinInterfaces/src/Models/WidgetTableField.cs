/*
 * Describes one table column or pivot header and its value, and turns it into an Excel named range
 * that can be parsed back. NamedRange joins a prefix, the table id and the field id, and a pivot
 * field adds either the Excel date of ValueTs or a hash of Value's text. NamedRangeField,
 * NamedRangePivotValueDate and WidgetTableFields.GetByNamedRange read those parts back with
 * regexes. The data type is parsed lazily from the serialized type string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Hashing;
using Newtonsoft.Json;
using SyncInterfaces.Interfaces;
using Type = System.Type;

namespace AddinInterfaces.Models
{
    [System.Runtime.Serialization.DataContract]
    public class WidgetTableField : ISafeJsonValues
    {
        public int ExTableId { get; set; }
        /// <summary>
        /// Cache for DataType, with UNKNOWN meaning "not parsed yet": a type string that parses to
        /// UNKNOWN is parsed again on each read, and setting __Type after a successful parse no
        /// longer changes DataType.
        /// </summary>
        private DataType _DataType = DataType.UNKNOWN;
        public WidgetTableField()
        {
        }

        public static HashSet<string> FIELDS_PREFIXES = new HashSet<string>
        {
            WidgetTableConstants.FIELD_PIVOT_PREFIX,
            WidgetTableConstants.FIELD_COL_PREFIX
        };

        [System.Runtime.Serialization.DataMember(Name = "field")]
        public int Field { get; set; }

        /// <summary>
        /// Used for cashed excel name
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "field_name")]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "type")]
        public string __Type { private get; set; }

        public DataType DataType
        {
            get
            {
                if (_DataType == DataType.UNKNOWN)
                {
                    _DataType = Talvezo.DotNet.Models.Types.FromString(__Type);
                }

                return _DataType;
            }
        }

        public int ColumnIndex { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "value")]
        public object Value { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "is_pivot")]
        public bool IsPivot { get; set; }

        public Axis SchemaAxis { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "value_ts")]
        public long ValueTs { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "sorting")]
        public Sorting Sorting { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "label_format")]
        public string __labelFormat { get; set; } //Might be null

        public bool IsSqlQueryCalcField { get; set; }

        public int? NamedRangePivotValueDate
        {
            get
            {
                // Only pivot names carry a date part. The third integer group of the date pattern,
                // matched against this field's own NamedRange, is that Excel date; a non-match
                // gives null.
                if (IsPivot)
                {
                    var pivotTuple = RegexUtils.ThreeGroupMatchInt(NamedRange,
                        WidgetTableConstants.FIELD_PIVOT_ID_DATE_REG_EX);
                    if (pivotTuple != null)
                    {
                        return pivotTuple.Item3;
                    }
                }

                return null;
            }
        }

        public string FindNamedRange(HashSet<string> namedRanges)
        {
            if (namedRanges.Contains(NamedRange))
            {
                return NamedRange;
            }

            return null;
        }

        public string LabelFormat
        {
            get
            {
                // We want to stop having a problem where the service returns empty label formats for dates (mainly Excel Addin)
                if (__labelFormat.IsNullOrWhiteSpace())
                {
                    // For DATE fields with a null or blank format, the current culture's short
                    // date pattern is used; other types return the raw value, which may be null.
                    if (DataType == DataType.DATE)
                    {
                        return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                    }
                }

                return __labelFormat;
            }
        }

        [System.Runtime.Serialization.DataMember(Name = "values_format")]
        public string ValuesFormat { get; set; }

        public object ExcelValueFormat
        {
            get
            {
                // Pivot headers go through the axis formatter, so SchemaAxis must be set for pivot
                // fields; this call and the one in DisplayFormat differ only in the first flag.
                if (IsPivot)
                {
                    return SchemaAxis.FormatValue(Value, false, true);
                }

                return Value;
            }
        }

        public string DisplayFormat
        {
            get
            {
                if (IsPivot)
                {
                    return SchemaAxis.FormatValue(Value, true, true);
                }

                // Non-pivot fields print Value directly, so Value must not be null here.
                return Value.ToString();
            }
        }

        public long ValueTsAsExcelDate
        {
            get
            {
                // A zero or negative timestamp means no date and maps to 0 instead of being
                // converted.
                if (ValueTs <= 0)
                {
                    return 0;
                }
                return DateUtils.UnixTimestampToUtcExcelDate(ValueTs);
            }
        }

        /// <summary>
        /// HTML-decodes the name, a string Value and the sorting; values that are not strings are
        /// left as they are.
        /// </summary>
        public void DoDecode()
        {
            Name = Name.HtmlDecode();

            if (Value is string)
            {
                Value = Value.ToString().HtmlDecode();
            }

            Sorting?.DoDecode();
        }

        public int? NamedRangeField
        {
            get
            {
                var nonPivotexReg = WidgetTableConstants.FIELD_COL_REG_EX;
                // Uses the pivot or the column pattern, matching the shape NamedRange gave this
                // field. It returns the second integer group, which is the field id, or null when
                // the name does not match.
                if (IsPivot)
                {
                    nonPivotexReg = WidgetTableConstants.FIELD_PIVOT_REG_EX;
                }
                var groups = RegexUtils.TwoGroupMatchInt(NamedRange, nonPivotexReg);
                if (groups != null)
                {
                    return groups.Item2;
                }
                return null;
            }
        }

        /// <summary>
        /// This is the NamedRange that we are also using when we insert it into the sheet
        /// </summary>
        public string NamedRange
        {
            get
            {
                // Example: a pivot DATE field with ExTableId 7, Field 3 and a positive ValueTs
                // gives the pivot prefix, then 7_3_ and its Excel date. A non-date pivot ends in
                // the hash of Value's text instead, and a column gives the column prefix followed
                // by 7_3.
                if (IsPivot)
                {
                    if (DataType == DataType.DATE)
                    {
                        return $"{WidgetTableConstants.FIELD_PIVOT_PREFIX}{ExTableId}_{Field}_{ValueTsAsExcelDate}";
                    }

                    return $"{WidgetTableConstants.FIELD_PIVOT_PREFIX}{ExTableId}_{Field}_{Value.ToString().Hash()}";
                }

                return $"{WidgetTableConstants.FIELD_COL_PREFIX}{ExTableId}_{Field}";
            }
        }

        /// <summary>
        /// Called from the Register-NamedRange Event not RefreshData
        /// </summary>
        public static bool IsTableNamedRange(string namedRange)
        {
            // Checks whether the name contains either prefix anywhere, not only at its start; null
            // gives false.
            if (namedRange != null)
            {
                if (namedRange.Contains(WidgetTableConstants.FIELD_PIVOT_PREFIX)
                    || namedRange.Contains(WidgetTableConstants.FIELD_COL_PREFIX))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
