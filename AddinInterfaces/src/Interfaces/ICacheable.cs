/*
 * Lets a type expose a string cache key through one read-only property.
 */
namespace AddinInterfaces.Interfaces
{
    public interface ICacheable
    {
        string CacheKey { get; }
    }
}
