/*
 * Wraps one cache_key string; CacheKeyOrEmpty returns it, or an empty string when the CacheKey
 * itself is null.
 */
namespace Talvezo.DotNet.Utils
{
    public class CacheKey
    {
        public const string CacheKeyString = "cache_key";

        public string cache_key { get; set; }

    }

    public static class CacheKeyHelpers
    {
        public static string CacheKeyOrEmpty(this CacheKey k)
        {
            return (k == null) ? "" : k.cache_key;
        }
    }
}
