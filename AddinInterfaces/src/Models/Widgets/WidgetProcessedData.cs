/*
 * Holds what processing produced for one widget: table data, flat values keyed by string, server
 * and client error lists, performance summaries and metric details. Every collection starts out
 * empty. WidgetDataForTable and Metric stay null unless they are assigned or CreateEmpty is used.
 */
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Performance;
using System;
using System.Collections.Generic;
using Talvezo.DotNet.Utils.Models;

namespace AddinInterfaces.Models.Widgets;

public class WidgetProcessedData : IBaseModelData
{
    /// <summary>
    /// Unlike the default constructor, this gives a non-null table with empty fields and an empty
    /// row list. Callers can then read WidgetDataForTable.Fields and Data without null checks.
    /// </summary>
    public static WidgetProcessedData CreateEmpty() => new WidgetProcessedData { WidgetDataForTable = new WidgetDataForTable { Fields = new WidgetTableFields(), Data = new DataRowsList() } };

    public Widget SourceWidget { get; set; }

    public string CurrencyCode { get; set; }

    public WidgetDataForTable WidgetDataForTable { get; set; }
    public string QueryJsonRawText { get; set; }
    public Dictionary<string, object> FlatData { get; set; } = new();
    public NewFunctionData FlatDataNew { get; set; } = new();
    public NewFunctionData RawServerFlatData = new();
    public FunctionFlatDataWithKey AccumulatedServerFlatData = new();
    public FunctionFlatDataWithKey AccumulatedServerMissingData = new();
    public Dictionary<string, RequestPerformanceSummary> PerformanceData { get; set; } = new();
    /// <summary>
    /// These two dictionaries use the default string comparer, so their keys are case-sensitive.
    /// SucceededClientKeys and RowErrorCodes ignore case.
    /// </summary>
    public Dictionary<string, FunctionErrorDataList> NewFunctionClientErrors = new();
    public Dictionary<string, FunctionErrorDataList> NewFunctionServerErrors = new();
    public MetricResponseDetails Metric { get; set; }
    /// <summary>
    /// The property is get-only, so the set instance never changes. Keys that differ only in casing
    /// count as one entry.
    /// </summary>
    public HashSet<string> SucceededClientKeys { get; } = new(StringComparer.InvariantCultureIgnoreCase);

    /// <summary>
    /// Dictionary of Row number to Column name to Error Code
    /// </summary>
    public Dictionary<string, Dictionary<string, string>> RowErrorCodes { get; } = new(StringComparer.InvariantCultureIgnoreCase);
}
