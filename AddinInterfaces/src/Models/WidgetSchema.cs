/*
 * Holds a widget's definition as received in JSON, plus metric settings and a name-keyed map of
 * its fields. InitSchema prepares it by HTML-decoding, building the Fields map from the raw field
 * list, and adjusting filters. It then links each field to the template's field through
 * TemplatesResolver, which must be set first. Later lookups use either the Fields map or the raw
 * __FunctionFields list. GetFunctionField can append to the raw list on demand, and such additions
 * are absent from the map until BuildAxises runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models;

[DataContract]
public class WidgetSchema : ISafeJsonValues
{
    public const int FieldIdValueCeiling = int.MaxValue;
    public const int SqlQueryFieldCalcValueStart = -10;
    public static int DR_VALUES_ID = -1;
    /// <summary>
    /// Static initialisers run in declaration order, so DR_VALUES_ID must stay above this line and
    /// the value is int.MaxValue - 1. Moved below, DR_VALUES_ID would still read 0 here and the
    /// result would be int.MaxValue.
    /// </summary>
    public static int DR_ADDIN_FIELD_ID = int.MaxValue + DR_VALUES_ID;

    [DataMember(Name = "name")] public string Name;
    [DataMember(Name = "filters")] public FilterList Filters;
    [DataMember(Name = "vals")] public ValuesAxis Values;
    [DataMember(Name = "update_time")] public long UpdateTime;
    [DataMember(Name = "aggfun")] public string Aggfun;
    [DataMember(Name = "calculated_value_names")] public HashSet<string> CalculatedValuesNames;
    [DataMember(Name = "values_format")] public string ValuesFormat;
    [DataMember(Name = "label_format")] public string LabelFormat;
    [DataMember(Name = "dimension_field")] public Axis DimensionField;
    [DataMember(Name = "published_item")] public PublishItemWidget PublishItem;
    [DataMember(Name = "chart_type")] public string ChartType;
    [DataMember(Name = "sql_query")] public string SqlQuery;

    public List<int> MetricOperandIds { get; set; } = new List<int>();
    public List<string> MetricDimensions { get; set; } = new List<string>();
    public AxisDictionary Fields { get; set; } = new AxisDictionary();
    public ITemplatesAPI TemplatesResolver { get; set; }

    [DataMember(Name = "id")] public int Id { get; set; }
    [DataMember(Name = "template_id")] public int? TemplateId { get; set; }
    [DataMember(Name = "fields")] public AxisList __FunctionFields { get; set; }
    [DataMember(Name = "dashboard_name")] public string DashboardName { get; set; }
    [DataMember(Name = "dashboard")] public int? DashboardId { get; set; }
    public string MetricKind { get; set; }
    public int? MetricSourceTemplateId { get; set; }
    public string MetricFormula { get; set; }
    public int? MetricValueFieldId { get; set; }
    public string MetricUpdatedAt { get; set; }
    public long? MetricDataVersion { get; set; }
    public string MetricNumberFormat { get; set; }
    /// <summary>
    /// Compares ignoring case, and is false when MetricKind is null.
    /// </summary>
    public bool IsCalculatedMetric => string.Equals(MetricKind, "CALC", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Resolved once and cached in _functionAggType, so later changes to Aggfun are not seen. A
    /// blank Aggfun and any unrecognised name give Sum, and "AVG" maps to Average after
    /// lowercasing.
    /// </summary>
    public FunctionAggType FunctionAggType
    {
        get
        {
#region switch

            if (!_functionAggType.HasValue && Aggfun.IsNullOrWhiteSpace())
            {
                _functionAggType = FunctionAggType.Sum;
            }

            if (!_functionAggType.HasValue)
            {
                switch (Aggfun.ToLower())
                {
                    case "sum":
                        _functionAggType = FunctionAggType.Sum;
                        break;

                    case "avg":
                        _functionAggType = FunctionAggType.Average;
                        break;

                    case "min":
                        _functionAggType = FunctionAggType.Min;
                        break;

                    case "max":
                        _functionAggType = FunctionAggType.Max;
                        break;

                    case "count":
                        _functionAggType = FunctionAggType.Count;
                        break;

                    case "count_unique":
                        _functionAggType = FunctionAggType.UniqueCount;
                        break;

                    case "unique_values":
                        _functionAggType = FunctionAggType.UniqueValues;
                        break;

                    default:
                        _functionAggType = FunctionAggType.Sum;
                        break;
                }
            }

#endregion
            return _functionAggType.Value;
        }
    }
    private FunctionAggType? _functionAggType;
    public AxisList AllAxises { get; private set; }
    /// <summary>
    /// Replaces every value with the single given one; Values must already exist.
    /// </summary>
    public void SetValuesObject(Val val)
    {
        Values.Clear();
        Values.Add(val);
    }

    /// <summary>
    /// Decoding runs before BuildAxises so the map is keyed by decoded names. With addFilters false
    /// all filters are dropped; otherwise each is tagged with the template id, or 0. If the
    /// template schema is missing from the cache, the method logs and returns, leaving every axis
    /// without a TemplateField.
    /// </summary>
    public void InitSchema(string widgetKey, bool addFilters)
    {
        DoDecode();
        BuildAxises();
        if (!addFilters)
        {
            Filters?.Clear();
        }
        else
        {
            Filters?.ForEach(f => f.TableId = TemplateId.ToIntOrZero());
        }

        var tableSchema = TemplatesResolver.GetSchemaFromCache(TemplateId.ToIntOrZero());
        if (tableSchema == null)
        {
            LogHelper.Error($"Can't find template {TemplateId.ToIntOrZero()} for widget {widgetKey}");
            return;
        }

        foreach (var axis in Fields.Values)
        {
            axis.TemplateField = tableSchema.Fields.GetById(axis.Id);
        }
    }

    /// <summary>
    /// A null or empty raw list leaves the existing Fields map untouched.
    /// </summary>
    public void BuildAxises()
    {
        if (!__FunctionFields.IsNullOrEmpty())
        {
            __FunctionFields.DoDecode(); // Need decode here
            Fields = new AxisDictionary(FoldFieldsByName());
        }
    }

    // Deduplicate here so the map build can't crash, and warn so the
    // duplicates are visible in the log.
    private Dictionary<string, Axis> FoldFieldsByName()
    {
        var fieldsByName = new Dictionary<string, Axis>();
        var duplicateNames = new List<string>();
        foreach (var field in __FunctionFields)
        {
            // Keys use the default string comparer, so names differing only in case both survive.
            // A name seen three times is listed twice in the warning.
            if (fieldsByName.ContainsKey(field.Name))
            {
                duplicateNames.Add(field.Name);
                continue;
            }

            fieldsByName.Add(field.Name, field);
        }

        if (duplicateNames.Count > 0)
        {
            LogHelper.Warn(
                $"WidgetSchema.BuildAxises - widget={Id} template={TemplateId.ToIntOrZero()} has {duplicateNames.Count} " +
                $"duplicate field name(s) after decoding: {string.Join(", ", duplicateNames)}. Keeping the first occurrence of each.");
        }

        return fieldsByName;
    }

    /// <summary>
    /// An index at or beyond the count gives null instead of throwing.
    /// </summary>
    public Axis GetAxisByIndex(int index)
    {
        if (AllAxises.Count <= index)
        {
            return null;
        }

        return AllAxises[index];
    }

    public Axis GetFunctionFieldByName(string name)
    {
        if (name == null)
        {
            return null;
        }

        if (Fields.ContainsKey(name))
        {
            return Fields[name];
        }

        return null;
    }

    /// <summary>
    /// Matches ignore case and accept the name itself or the name with VT_ or System_ in front. The
    /// first field in list order matching any form wins, so a System_ field listed earlier beats an
    /// exact match listed later.
    /// </summary>
    public Axis GetFunctionFieldByDateName(string name)
    {
        if (name == null)
        {
            return null;
        }

        return
            __FunctionFields.FirstOrDefault(
                f => f.Name.CmpNoCase(name) ||  // same name
                    f.Name.CmpNoCase("VT_" + name) ||  // same name + VT_
                    f.Name.CmpNoCase("System_" + name)  // same name + System_
                    );
    }

    /// <summary>
    /// Adds at most one synthetic DR_Values text axis, remembered in _drValuesField. It also adds a
    /// SQL-query calculated field the first time its id is requested. Either way, the result is the
    /// first raw field with the requested id, or null.
    /// </summary>
    public Axis GetFunctionField(WidgetTableField field)
    {
        int fieldId = field.Field;
        string fieldName = field.Name;
        if (fieldId == DR_ADDIN_FIELD_ID && _drValuesField == null)
        {
            _drValuesField = new Axis(new Val(DR_ADDIN_FIELD_ID, "DR_Values", Types.TEXT_TYPE));
            __FunctionFields.Add(_drValuesField);
        }
        else if (field.IsSqlQueryCalcField &&
                 !__FunctionFields.Exists(ff => ff.Id == fieldId))
        {
            var axis = new Axis(new Val(fieldId, fieldName, field.DataType.ToString()));
            __FunctionFields.Add(axis);
        }

        return __FunctionFields.FirstOrDefault(f => f.Id == fieldId);
    }

    private Axis _drValuesField;

    public Filter GetFilterById(int fieldId)
    {
        return Filters?.FirstOrDefault(f => f.Id == fieldId);
    }

    public void DoDecode()
    {
        Name = Name.HtmlDecode();
        if (!CalculatedValuesNames.IsNullOrEmpty())
        {
            // The rebuilt set ignores case, so names that differ only in case after decoding
            // collapse into one. An empty or null set is kept as is.
            var decodedValues = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var item in CalculatedValuesNames)
            {
                decodedValues.AddIfNotExists(item.HtmlDecode());
            }

            CalculatedValuesNames = decodedValues;
        }
    }
}
