/*
 * A ribbon filter for table filters: its values come from the current file's table filter storage
 * by Id, and its key joins TableId with Id instead of the widget schema id.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models.Ribbons;

namespace AddinInterfaces.Models
{
    public class RibbonTableFilter : RibbonFilter
    {
        public override RibbonObjectType RibbonObjectType { get; set; } = RibbonObjectType.TableFilter;

        public RibbonTableFilter() : base () { }

        public RibbonTableFilter(FilterValues filterValues, string customName, int? customOrder)
            : base(filterValues, customName, customOrder) 
        { }

        public override FilterValues GetFilterValues(ICallContext context, IWidgetDataProvider WP)
        {
            return WP.TableFilterStorage.For(context.RunningApp.File).FindById(Id);
        }

        public override string GetKey()
        {
            return GetKey(TableId, Id);
        }

        public override FilterBaseInfo ToFilterBaseInfo(string file)
        {
            // Passes the filter Id in the widget schema id slot with index 0 and marks the info as
            // a table.
            return new FilterBaseInfo(new WidgetBaseInfo(file, Id, 0, false, true), Id, false) { IsTable = true };
        }
    }
}
