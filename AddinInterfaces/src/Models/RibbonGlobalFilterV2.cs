/*
 * Marks a ribbon filter as the GlobalFilterV2 type; lookup and keys stay those of RibbonFilter, so
 * value resolution still follows IsGlobal.
 */
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Models.Ribbons;

namespace AddinInterfaces.Models
{
    public class RibbonGlobalFilterV2 : RibbonFilter
    {
        public override RibbonObjectType RibbonObjectType { get; set; } = RibbonObjectType.GlobalFilterV2;

        public RibbonGlobalFilterV2() : base() { }

        public RibbonGlobalFilterV2(FilterValues filterValues, string customName, int? customOrder) 
            : base(filterValues, customName, customOrder) { }
    }
}
