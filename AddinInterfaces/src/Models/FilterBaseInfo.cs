/*
 * Describes a filter's owning widget and field. Global filters key themselves as "0_" plus the
 * field (field 7 gives "0_7"), others use the widget's key, and a missing widget yields schema id
 * 0.
 */
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Models;

public class FilterBaseInfo
{
    public FilterBaseInfo(WidgetBaseInfo wbi, int field, bool global = false)
    {
        _widgetBaseInfo = wbi; Field = field; IsGlobal = global;
    }

    public bool IsTable { get; set; }
    public bool IsFunction { get; set; }
    public bool IsGlobal { get; }
    public int Field { get; }

    public int WidgetSchemaId =>
        _widgetBaseInfo?.SchemaId ?? 0;

    public string WidgetKey =>
        !IsGlobal ? _widgetBaseInfo?.Key : $"0_{Field}";

    protected WidgetBaseInfo _widgetBaseInfo { get; set; }
}
