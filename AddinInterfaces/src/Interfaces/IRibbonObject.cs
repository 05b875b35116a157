/*
 * Describes an item shown on the ribbon: its id, its name, display name and custom name, its order
 * values and its ribbon object type. It wraps an underlying object set through
 * SetUnderlyingObject. It can build tooltip text and report its applied state against an
 * IAddinManager, or turn itself into a FilterBaseInfo for a path.
 */
using AddinInterfaces.Models;
using Talvezo.DotNet.Models.Ribbons;

namespace AddinInterfaces.Interfaces
{
    public interface IRibbonObject
    {
        int Id { get; set; }
        string Name { get; set; }
        string DisplayName { get; }
        int OrderKey { get; }
        int? CustomOrderOnRibbon { get; set; }
        int? IndexOnRibbon { get; set; }
        string CustomName { get; set; }
        string WidgetKey { get; }
        RibbonObjectType RibbonObjectType { get; set; }
        string GetKey();
        void SetUnderlyingObject(object o);
        string GetValuesOrDefaultTooltip(ICallContext context, IAddinManager addinManager);
        bool IsApplied(ICallContext context, IAddinManager addinManager);
        FilterBaseInfo ToFilterBaseInfo(string path);

        bool IsValid();
        bool IsNewList { get; }
    }
}
