/*
 * Contract for mapping a given path to a local path, if possible.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IAddinFilePathResolver
    {
        string TryResolveLocal(string path);
    }
}
