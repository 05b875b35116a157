/*
 * Models the axes of a widget schema and how each axis turns cell values into normalized keys,
 * index values and output formats. Axis reads field metadata through its data contract and derives
 * Format and DataType lazily from the raw strings. It turns stored dates, held as Unix timestamps,
 * into OLE Automation numbers or formatted text. ColAxis and RowAxis build named-range names from
 * a widget key, and a column name may carry a pivot suffix that GetPivotColIndex parses back. The
 * list types build schema signature strings and add a default text axis when they are empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using AddinInterfaces.Models.Tables;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Models
{
    [DataContract]
    public class Axis : ISafeJsonValues
    {
        private string _format = null;
        private DataType _DataType = DataType.Unspecified;
        /// <summary>
        /// The culture is built with useUserOverride false, so lowercasing and uppercasing follow
        /// fixed en-US rules whatever the user's regional settings are.
        /// </summary>
        public static CultureInfo _cultureInfo = new CultureInfo("en-US", false);

        /// <summary>
        /// A template field is the foreign key to the fields object
        /// It is assigned by the server during init phase (setting context schema)
        /// </summary>
        [IgnoreDataMember] public TemplateField TemplateField { get; set; }
        /// <summary>
        /// An axis with no TemplateField assigned counts as visible.
        /// </summary>
        public bool IsHidden => TemplateField?.IsHidden ?? false;
        [DataMember(Name = "id")] public int Id { get; set; }
        [DataMember(Name = "field")] public int Field { get; set; }
        [DataMember(Name = "name")] public string Name { get; set; }

        public string Format
        {
            get
            {
                // The result is cached on the first read that finds __Format set. Later changes to
                // __Format or Type, for example by DoDecode, are not seen once _format holds a
                // value.
                if (_format == null && !__Format.IsNullOrWhiteSpace())
                {
                    // if axis is of Date type - as excel supports only "y" for year, we must change all "Y" to "y"
                    if (Types.IsDate(Type))
                    {
                        _format = __Format.Replace("Y", "y");
                    }
                    else
                    {
                        _format = __Format;
                    }
                }

                return _format;
            }
        }

        [DataMember(Name = "format")] public string __Format { get; set; }
        [DataMember(Name = "type")] public string Type { get; set; }
        [DataMember(Name = "sorting")] public Sorting Sorting { get; set; }

        /// <summary>
        /// This property can only be written and exists to map the serialized "letter_case" string
        /// onto LetterCase. An unknown or null string gives LetterCaseMethod.none.
        /// </summary>
        [DataMember(Name = "letter_case")]
        public string _LetterCaseRaw
        {
            set
            {
                LetterCase = value switch
                {
                    "lowercase" => LetterCaseMethod.lowercase,
                    "uppercase" => LetterCaseMethod.uppercase,
                    "capitalize" => LetterCaseMethod.capitalize,
                    "proper" => LetterCaseMethod.proper,
                    _ => LetterCaseMethod.none
                };
            }
        }

        [DataMember(Name = "trim")] public bool TrimAndNormalize { get; set; }

        public DataType DataType
        {
            get
            {
                // The value is cached only once Types.FromString gives something other than
                // Unspecified. An unrecognized Type string is parsed again on every read.
                if (_DataType == DataType.Unspecified)
                {
                    _DataType = Types.FromString(Type);
                }

                return _DataType;
            }
        }

        public LetterCaseMethod LetterCase { get; private set; }

        public AxisType AxisType { get; set; }
        public int FunctionParameterIndex { get; set; }
        public int DataTableColumnIndex { get; set; }

        public bool IsDefaultAxis { get; set; } = false;
        public bool IsPivot { get; set; } = false;

        public Axis()
        {
        }

        /// <summary>
        /// Only Id, Name and Type are copied from the value. Format, sorting, letter case and trim
        /// settings keep their defaults.
        /// </summary>
        public Axis(Val v)
        {
            Id = v.Id;
            Name = v.Name;
            Type = v.Type;
        }

        /// <summary>
        /// The configured LetterCase is applied first, then the trim and space normalization runs
        /// when TrimAndNormalize is set.
        /// </summary>
        public string NormalizeValueOld(string s)
        {
            // trim and lower should be executed once for every [type].

            switch (LetterCase)
            {
                case LetterCaseMethod.lowercase:
                    s = s.ToLower(_cultureInfo);
                    break;
                case LetterCaseMethod.uppercase:
                    s = s.ToUpper(_cultureInfo);
                    break;
                case LetterCaseMethod.capitalize:
                    s = s.Capitalize();
                    break;
                case LetterCaseMethod.proper:
                    s = s.ProperCase(_cultureInfo);
                    break;
                case LetterCaseMethod.none:
                default:
                    break;
            }

            if (TrimAndNormalize)
            {
                return s.GetTrimmedAndSpaceNormalizedValue();
            }

            return s;
        }

        public string NormalizeValue(string s)
        {
            // Text values, and integer or number values that contain the range separator, are
            // lowercased with the fixed culture. Any other value of those numeric types is
            // canonicalized below instead.
            if (DataType == DataType.Text ||
                (DataType == DataType.Integer || DataType == DataType.Number) &&
                s.Contains(NewFunctionHelpers.RangeSeparator))
            {
                // text or integer range
                s = s.ToLower(_cultureInfo);

                if (TrimAndNormalize)
                {
                    return s.GetTrimmedAndSpaceNormalizedValue();
                }
            }
            else if (DataType == DataType.Integer)
            { 
                // Leading zeros are stripped so that the same integer always gives the same key:
                // "0042" becomes "42". The exact value "0" is kept as it is.
                if (s != "0")
                {
                    s = s.TrimStart('0');
                }
            }
            else if (DataType == DataType.Number)
            { 
                // A number is replaced by the text of what ToLongOrZero returns, so differently
                // written forms of the same value compare equal.
                s = s.ToLongOrZero().ToString();
            }

            return s;
        }
        
        /// <summary>
        /// HTML entities are decoded in the name, the raw format and the sorting, so this should
        /// run before Format is first read if the decoded text is wanted there.
        /// </summary>
        public void DoDecode()
        {
            Name = Name.HtmlDecode();
            __Format = __Format.HtmlDecode();
            Sorting?.DoDecode();
        }

        public void VerifyType()
        {
            // An unspecified type is only logged as an error. The axis stays usable, and DataType
            // falls back to whatever Types.FromString returns.
            if (Types.IsUnspecified(Type))
            {
                LogHelper.Error($"Unspecified type for field={Name}, id={Id}.");
            }
        }

        //used for all index based queries
        public string ToIndex(string value)
        {
            // Total markers pass through unchanged, so they never go into the date conversion.
            if (DataProcessingExtensions.IsDrTotalValue(value))
            {
                return value;
            }

            if (Type == Types.DATE_TYPE)
            {
                // A date value is a Unix timestamp turned into an OLE Automation date string, so
                // timestamp 0 becomes "25569" (1970-01-01). Blank values are returned unchanged.
                return value.IsBlankOrNull() ? value : DateUtils.UnixTimestampToUtcDateTime(value.ToLongOrZero()).ToOADate().ToString();
            }

            return value;
        }

        /// <summary>
        /// Get the format for the value as it appears.
        /// For us, dates are stored as text, yet we will output them as dates, therefore we will format them once written.
        /// </summary>
        public string ValueFormat
        {
            get
            {
                // An explicit format wins. Otherwise the type picks one: the current culture's
                // short date pattern, three decimals for number and float, whole numbers for
                // integer, and "@" (Excel's text format) for anything else.
                if (!Format.IsNullOrWhiteSpace())
                {
                    return Format;
                }

                if (Type == Types.DATE_TYPE)
                {
                    return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                }

                if (Type == Types.NUMBER_TYPE || Type == Types.FLOAT_TYPE)
                {
                    return "0.000";
                }

                if (Type == Types.INTEGER_TYPE)
                {
                    return "0";
                }

                return "@";
            }
        }

        public object FormatValueGetNumber(object value, bool dateAsFormattedString = false, bool formatNulls = true)
        {
            try
            {
                // if formatNulls is false and value is null - don't format the null value (return null)
                if (!formatNulls)
                {
                    // With formatNulls false, a null or DBNull is returned as null instead of the
                    // Null marker below.
                    if (value == null || value == DBNull.Value)
                    {
                        return null;
                    }
                }
                // Format null values of dates to empty string - show "" instead of "12/31/1969"
                // Format null values of text axis
                if (value == null || value == DBNull.Value)
                {
                    return DataProcessingExtensions.Null;
                }

                if (DataType == DataType.Date)
                {
                    string valueStr = value.ToString();

                    // Blank dates are returned as text rather than converted, so an empty cell is
                    // not shown as the epoch date.
                    if (valueStr.IsNullOrWhiteSpace() || valueStr.IsBlankOrNull())
                    {
                        return valueStr.ToStringValueOrDefault();
                    }

                    if (dateAsFormattedString)
                    {
                        // A non-numeric date string makes long.Parse throw here. The catch below
                        // then logs a warning and the method returns an empty string.
                        return DateUtils.UnixTimestampToUtcDateTime(long.Parse(valueStr)).ToString(ValueFormat);
                    }

                    return DateUtils.UnixTimestampToUtcDateTime(long.Parse(valueStr)).ToOADate();
                }
                else if (DataType == DataType.Text)
                {
                    // Text values are HTML-decoded. Any other type, such as an integer or number,
                    // is returned as the original object.
                    return value.ToString().HtmlDecode();
                }

                return value;
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"FormatValueGetNumber axis={Id} name={Name}");
            }

            return "";
        }
        
        public string FormatValue(object value, bool dateAsFormattedString = false, bool formatNulls = true)
        {
            try
            {
                // The same value as FormatValueGetNumber is returned, turned into a string with
                // ToStringOrNull.
                return FormatValueGetNumber(value, dateAsFormattedString, formatNulls).ToStringOrNull();
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"FormatValue axis={Id} name={Name}");
            }

            return "";
        }

        public Type ToType() => Types.ToType(Type);

        /// <summary>
        /// The base axis has no named range. ColAxis and RowAxis override this, and the pivot
        /// variant falls back to it.
        /// </summary>
        public virtual string NamedRange(Widget widget) => null;
        public virtual string NamedRangePivot(Widget widget, int index) => NamedRange(widget);
    }

    [DataContract]
    public class AxisList : List<Axis>, ISafeJsonValues
    {
        public AxisList()
        {
        }

        public AxisList(IEnumerable<Axis> axisList) : base(axisList)
        {
        }
        public AxisList(int capacity) : base(capacity)
        {
        }

        public void DoDecode()
        {
            ForEach(t => t.DoDecode());
        }

        public Axis GetByName(string name)
        {
            // The lookup returns the first axis whose name matches exactly, or null when there is
            // none.
            return this.Count == 0 ? null : this.FirstOrDefault(a => a.Name == name);
        }
    }

    [DataContract]
    public class AxisDictionary : Dictionary<string, Axis>
    {
        public AxisDictionary()
        {
        }

        public AxisDictionary(Dictionary<string, Axis> dic) : base(dic)
        {
        }
    }

    [DataContract]
    public class ColAxis : Axis
    {
        /// <summary>
        /// Column range names have the form "col_{key}_" followed by the axis Id. IsColNamedRange
        /// relies on the "col_" prefix to recognize them.
        /// </summary>
        public static string ColNamedRange(string key) => $"col_{key}_";
        public static bool IsColNamedRange(string name) => name.StartsWith("col_");

        //Fo pivot support, we already include in our named range queries sub-columns [ColNamedRange]_piv_[N]
        public static string SUB_COLUMN_PREF = "_piv_";

        public static int? GetPivotColIndex(string name)
        {
            if (name.IndexOf(SUB_COLUMN_PREF) == -1)
            {
                return null;
            }

            // The digits after "_piv_" are captured. For "col_w1_5_piv_2" this gives 2. A name
            // with no such match, or with more than one, gives null.
            System.Text.RegularExpressions.MatchCollection match = System.Text.RegularExpressions.Regex.Matches(name, $"{SUB_COLUMN_PREF}([0-9]+)");

            if (match.Count != 1)
            {
                return null;
            }

            return match[0].Groups[1].Value.ToInt();
        }

        /// <summary>
        /// For widget key "w1" and Id 5 this gives "col_w1_5", and the pivot form with index 2
        /// gives "col_w1_5_piv_2".
        /// </summary>
        public override string NamedRange(Widget widget) => $"{ColNamedRange(widget.Key)}{Id}";
        public override string NamedRangePivot(Widget widget, int index) => $"{ColNamedRange(widget.Key)}{Id}{SUB_COLUMN_PREF}{index}";
    }

    [DataContract]
    public class RowAxis : Axis
    {
        public static string RowNamedRange(string key) => $"row_{key}_";

        public static bool IsRowNamedRange(string name) => name.StartsWith("row_");

        /// <summary>
        /// For widget key "w1" and Id 5 this gives "row_w1_5".
        /// </summary>
        public override string NamedRange(Widget widget) => $"{RowNamedRange(widget.Key)}{Id}";
    }

    /// <summary>
    /// Using extended lists for easy signatures
    /// </summary>
    public class RowsAxis : List<RowAxis>, ISchemaSignature
    {
        public Axis DefaultAxis => this.FirstOrDefault(j => j.IsDefaultAxis);

        /// <summary>
        /// The Id and Name of each axis are joined in list order, for example "rows_1Region2City",
        /// so a reordered or renamed axis changes the signature.
        /// </summary>
        public string Signature => $"rows_{string.Join("", this.Select(a => $"{a.Id}{a.Name}"))}";

        public void AddDefaultIfNeeded()
        {
            // An empty list gets one hidden-by-default text axis named "Rows", marked as the
            // default axis.
            if (Count == 0)
            {
                Add(new RowAxis { AxisType = AxisType.row, Name = "Rows", IsDefaultAxis = true, Type = Talvezo.DotNet.Models.Types.TEXT_TYPE });
            }
        }
    }

    /// <summary>
    /// Using extended lists for easy signatures
    /// </summary>
    public class ColsAxis : List<ColAxis>, ISchemaSignature
    {
        public Axis DefaultAxis => this.FirstOrDefault(j => j.IsDefaultAxis);

        public string Signature => $"cols_{string.Join("", this.Select(a => $"{a.Id}{a.Name}"))}";

        public int MaxPivotIndex
        {
            get
            {
                // The result is the highest FunctionParameterIndex among pivot columns, or 0 when
                // no column is a pivot.
                System.Collections.Generic.IEnumerable<ColAxis> pivotColumns = this.Where(b => b.IsPivot);

                if (!pivotColumns.Any())
                {
                    return 0;
                }

                return pivotColumns.Max(a => a.FunctionParameterIndex);
            }
        }

        public void AddDefaultIfNeeded()
        {
            if (Count == 0)
            {
                // An empty list gets one text axis named "Cols", marked as the default axis.
                Add(new ColAxis { AxisType = AxisType.col, Name = "Cols", IsDefaultAxis = true, Type = Talvezo.DotNet.Models.Types.TEXT_TYPE });
            }
        }
    }

    public class ValuesAxis : List<Val>, ISchemaSignature
    {
        public string SelectedValueName { get; set; } = null;
        
        public string Signature
        {
            get
            {
                // This expects FirstOrSelectedValue to find a value. An empty list, or a selected
                // name that matches nothing, gives null here.
                Val v = FirstOrSelectedValue();
                
                return $"val_{v.Name}{v.Id}";
            }
        }

        public Val FirstOrSelectedValue()
        {
            return (SelectedValueName == null) ? this.FirstOrDefault() : this.FirstOrDefault(a => a.Name == SelectedValueName);
        }

        public void AddOrUpdateUniqueByParent(Val v)
        {
            // Any value with the same ParentId is removed first, so each parent keeps at most one
            // value and the newest one goes to the end.
            RemoveAll(a => a.ParentId == v.ParentId);
            Add(v);
        }

        public Val GetByParentId(int id) => this.FirstOrDefault(a => a.ParentId == id);
        public IEnumerable<string> AllNames => this.Select(a => a.Name);

        public bool ContainsValueField(int fieldId)
        {
            // The match is on UniqueId, not on Id.
            return this.Any(f => f.UniqueId == fieldId);
        }
    }

    public class AxisFlatStringValues
    {
        private readonly Dictionary<int, System.Collections.Generic.HashSet<string>> _axisToStr = new Dictionary<int, System.Collections.Generic.HashSet<string>>();

        public void Add(int axisId, string val)
        {
            if (!_axisToStr.ContainsKey(axisId))
            {
                _axisToStr[axisId] = new System.Collections.Generic.HashSet<string>();
            }

            // Strings are grouped by axis id, and a repeated string for the same axis is stored
            // only once.
            _axisToStr[axisId].AddIfNotExists(val);
        }
    }

    public class CalculateMode
    {
        /// <summary>
        /// The default mode is manual.
        /// </summary>
        public static CalculateMode Default() => new CalculateMode { CalculateModeFlag = CalculateModeFlag.manual };
        public CalculateModeFlag CalculateModeFlag { get; set; }
    }
}
