/*
 * Static entry points for classifying Excel named ranges as filter ranges. They try the
 * global-filter parser first and fall back to the table-filter parser. They also test a name
 * against every widget, axis and filter prefix check.
 */
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Models.Filters
{
    public static class FilterHelpers
    {
        public static FilterBaseInfo FilterFromNamedRange(string name)
        {
            var info = GlobalFilter.GetFilterBaseInfoFromNameRange(name);
            if (info != null) return info;

            return TableFilter.GetFilterBaseInfoFromNameRange(name);
        }

        public static bool IsFilterNamedRange(string appNameRange)
        {
            return WidgetBaseInfo.IsWidgetNamedRange(appNameRange)
                   || ColAxis.IsColNamedRange(appNameRange)
                   || RowAxis.IsRowNamedRange(appNameRange)
                   || Filter.IsFilterNameRange(appNameRange)
                   || GlobalFilter.IsGlobalFilterNameRange(appNameRange);
        }
    }
}
