/*
 * Declares access to the add-in's local configuration object.
 */
using AddinInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    public interface ISyncConfigurationProvider
    {
        AddinLocalConfiguration GetLocalConfig();
    }
}
