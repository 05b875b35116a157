
/*
 * Declares a store of string settings keyed by name, with a load step, insert-or-update and
 * lookups that fall back to a default.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IPersonalConfigManager
    {
        void LoadConfig();
        void AddOrUpdate(string key, string value);
        string GetValueOrDefault(string key, string defaultValue = "");
        bool TryGetFresh(string key, out string value);
    }
}
