/*
 * Exposes a display name string and a RibbonObjectType as read-only properties.
 */
using Talvezo.DotNet.Models.Ribbons;

namespace AddinInterfaces.Interfaces
{
    public interface IDisplayNameResolver
    {
        string DisplayName { get; }
        RibbonObjectType RibbonObjectType { get; }
    }
}
