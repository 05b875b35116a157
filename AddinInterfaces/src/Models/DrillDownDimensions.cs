/*
 * Models the dimension values behind a drill-down. Each DrillDownDimension pairs a field, type and
 * raw value with the widget, template, aggregator and drill it belongs to, and DrillDownDimensions
 * collects them for grouping and hashing. Equality of single dimensions feeds the list's HashId,
 * which becomes part of the keys that GroupByDrillIdAndWidget builds. DrillDownDataWidget ties a
 * widget and its metric query to lists of dimensions, and the error and report classes carry
 * serialised results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;

namespace AddinInterfaces.Models;

[DataContract]
public class DrillDownDimension
{
    [DataMember(Name = "field")] public int Field { get; set; }
    [DataMember(Name = "name")] public string Name { get; set; }
    [DataMember(Name = "type")] public string Type { get; set; }
    [DataMember(Name = "value")] public object Value { get; set; }

    public int WidgetId { get; set; }
    public int TemplateId { get; set; }
    public string AggType { get; set; }
    public long DrillId { get; set; }

    /// <summary>
    /// Null becomes the Null marker. For date types, a string holding an OLE Automation day number
    /// is read with double.Parse (current culture), and its ticks are relabelled as UTC without
    /// shifting, then returned as a Unix timestamp. Non-string dates and other types pass through
    /// unchanged.
    /// </summary>
    public object SourceValue
    {
        get {
            if (Value == null)
            {
                return DataProcessingExtensions.Null;
            }

            if (Types.IsDate(Type) && Value is string)
            {
                string sval = Value.ToString();
                if (sval.IsNullString())
                {
                    return DataProcessingExtensions.Null;
                }

                try {
                    var dt = DateTime.FromOADate(double.Parse(sval));
                    return new DateTime(dt.Ticks, DateTimeKind.Utc).UnixTimestampLong();
                } catch (Exception exc) {
                    exc.LogExceptionWarn($"IsDate {Type}, Value {Value}", throwException: true);
                }

                // Reached only when parsing failed and the logging call did not rethrow.
                return DataProcessingExtensions.Blank;
            }

            return Value;
        }
    }
    /// <summary>
    /// DrillId is left out here and in GetHashCode, so dimensions that differ only by drill compare
    /// equal. Value uses object.Equals, so a boxed int 1 and a boxed long 1 differ.
    /// </summary>
    private bool Equals(DrillDownDimension other) =>
        Field == other.Field &&
        Name == other.Name &&
        Type == other.Type &&
        Equals(Value, other.Value) &&
        WidgetId == other.WidgetId &&
        TemplateId == other.TemplateId &&
        AggType == other.AggType;

    public override bool Equals(object obj)
    {
        if (obj is null)
        {
            return false;
        }

        return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((DrillDownDimension)obj);
    }

    public override int GetHashCode() =>
        HashCode.Combine(Field, Name, Type, Value, WidgetId, TemplateId, AggType);
}
public class DrillDownDataWidget
{
    public Widget Widget { get; set; }
    public FunctionDataQuery MetricQuery { get; set; }

    public List<DrillDownDimensions> Dims { get; set; } = new List<DrillDownDimensions>();
    public List<string> MetricCells { get; } = new List<string>();
}
[DataContract]
public class DrillDownDimensions : List<DrillDownDimension>
{
    /// <summary>
    /// Item hashes are folded in list order, so reordering changes the result and an empty list
    /// gives 0. System.HashCode is seeded per process, so the number is not stable across runs.
    /// </summary>
    public int HashId =>
        this.Aggregate(0, (currentHashId, item) => HashCode.Combine(currentHashId, item.GetHashCode()));

    public DrillDownDimensions()
    { }

    public DrillDownDimensions(IEnumerable<DrillDownDimension> list) : base(list)
    { }

    public Dictionary<long, DrillDownDimensions> GroupByDrillId()
    {
        return this
            .GroupBy(x => x.DrillId)
            .ToDictionary(y => y.Key, value => new DrillDownDimensions(value.Select(i => i)));
    }

    /// <summary>
    /// Keys join drill, widget and the HashId of the whole list, not of the group. For example,
    /// drill 5 and widget 12 give "5_12_" followed by that hash.
    /// </summary>
    public Dictionary<string, DrillDownDimensions> GroupByDrillIdAndWidget()
    {
        return this
            .GroupBy(x => new { x.DrillId, x.WidgetId })
            .ToDictionary(y => $"{y.Key.DrillId}_{y.Key.WidgetId}_{HashId}", 
                value => new DrillDownDimensions(value.Select(i => i)));
    }

    /// <summary>
    /// Returns "" for an empty list; otherwise it returns the first item's AggType, which may
    /// itself be null.
    /// </summary>
    public string FirstAggregator()
    {
        if (Count > 0)
        {
            return this[0].AggType;
        }

        return "";
    }
}

[DataContract]
public class DrillDownErrorData
{
    [DataMember(Name = "error")] public string Error { get; set; }
    [DataMember(Name = "rows_count")] public int? RowsCount { get; set; }
    [DataMember(Name = "cols_count")] public int? ColsCount { get; set; }
}

[DataContract]
public class DrillDownReportData
{
    [DataMember(Name = "drill_down_report_id")] public int ReportId { get; set; }
}
