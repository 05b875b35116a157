/*
 * Contract with a single read-only Name that implementations supply.
 */
namespace SyncInterfaces.Interfaces
{
    public interface IFileWatcherAtt
    {
        string Name { get;  }

    }
}
