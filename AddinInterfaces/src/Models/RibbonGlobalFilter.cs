/*
 * A ribbon filter of type GlobalFilter whose values always come from global filter storage for the
 * current workbook file, whatever IsGlobal holds.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Models.Ribbons;

namespace AddinInterfaces.Models
{
    public class RibbonGlobalFilter : RibbonFilter
    {
        public override RibbonObjectType RibbonObjectType { get; set; } = RibbonObjectType.GlobalFilter;

        public RibbonGlobalFilter() : base () { }

        public RibbonGlobalFilter(FilterValues filterValues, string customName, int? customOrder) 
            : base (filterValues, customName, customOrder) { }

        public override FilterValues GetFilterValues(ICallContext context, IWidgetDataProvider WP)
        {
            return WP.GlobalFilterStorage.FindById(context.RunningApp.File, Id);
        }
    }
}
