/*
 * Declares lookup of localized strings by name, with resources loaded from an assembly for a
 * culture and a fallback culture.
 */
using System.Globalization;
using System.Reflection;

namespace AddinInterfaces.Interfaces
{
    public interface IResourceManager
    {
        string GetString(string name);
        bool LoadResources(CultureInfo cultureInfo, CultureInfo fallBackInfo, Assembly assembly);
    }
}
