using Talvezo.DotNet.Models.Filters;
using static Talvezo.DotNet.Models.Filters.FilterStorage;
using Talvezo.DotNet.Utils.Extensions;
using System;

namespace AddinInterfaces.Models.Filters;

using Newtonsoft.Json;
using System.Runtime.Serialization;

[DataContract]
public class TableFilter : FilterNewBase
{
    #region names
    public static string FILTER_TABLE_FILTER_NAME_RANGE_TEMPLATE = "dr_table_filter_";
    public static string FILTER_TABLE_FILTER_NAME_NAME_RANGE_TEMPLATE = "dr_table_name_filter_";

    /// <summary>
    /// The value prefix "dr_table_filter_" is also the start of this control prefix. A name that
    /// starts with the value prefix may therefore be a control range, so check control names with
    /// the longer prefix.
    /// </summary>
    public static string FILTER_TABLE_FILTER_CONTROL_NAMED_RANGE_TEMPLATE = "dr_table_filter_control_";
    public static string GenerateTableFilterControlNamedRange(int tableFilterId) => $"{FILTER_TABLE_FILTER_CONTROL_NAMED_RANGE_TEMPLATE}{tableFilterId}";
    #endregion
    public TableFilter()
    {
    }

    public TableFilter(TemplateField field, FiltersStorageValues storageValues) : base(storageValues)
    {
        // Both __Field and id take the template field's id.
        __Field = id = field.Id;

        Name = field.Name;
        Type = field.Type;
        Sorting = field.Sorting;
        DisplayDateFormat = DateFormatTokens.ToDotNet(field.Format);
    }

    public TableFilter(TemplateField templateField, bool listOnly) : base(templateField, listOnly)
    {
    }

    public TableFilter(FiltersStorageValues storageValues) : base(storageValues)
    {
    }

    /// <summary>
    /// For id 12 these give "dr_table_filter_12" and "dr_table_name_filter_12". The control range
    /// would be "dr_table_filter_control_12".
    /// </summary>
    public static string GenerateValueNamedRange(int id) => $"{FILTER_TABLE_FILTER_NAME_RANGE_TEMPLATE}{id}";
    public static string GenerateNameNamedRange(int id) => $"{FILTER_TABLE_FILTER_NAME_NAME_RANGE_TEMPLATE}{id}";

    public override string TypeName => "Table " + FilterOrList;

    public override string ValueNamedRange => GenerateValueNamedRange(Id);

    public override string NameNamedRange => GenerateNameNamedRange(Id);
    public override string ControlledNamedRange => GenerateTableFilterControlNamedRange(Id);

    /// <summary>
    /// name must not be null. The check is a plain prefix match, so any name starting with the
    /// control prefix counts.
    /// </summary>
    public static bool IsTableFilterControlRange(string name) => name.StartsWith(FILTER_TABLE_FILTER_CONTROL_NAMED_RANGE_TEMPLATE);

    public static FilterBaseInfo GetFilterBaseInfoFromNameRange(string name) => GetFilterBaseInfoFromNameRange(name, FILTER_TABLE_FILTER_CONTROL_NAMED_RANGE_TEMPLATE);

    /// <summary>
    /// TableId is included so the same filter id in two tables gives different keys, for example
    /// "3_12" and "4_12".
    /// </summary>
    public override string KeyForRibbon => $"{TableId}_{Id}";
}
