using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WELRAREX.FeatureFlags
{
    public interface IFeatureFlags
    {
        bool IsEnabled(string flagName, FeatureFlagsContext context);
    }

    public interface IFeatureFlagsAsync
    {
        Task<bool> IsEnabledAsync(string flagName, FeatureFlagsContext context, CancellationToken ct = default);

        bool TryGetCachedEnabled(string flagName, FeatureFlagsContext context, out bool enabled);

        /// <summary>
        /// Fetches several flags at once and returns the values keyed by flag name.
        /// </summary>
        Task<IReadOnlyDictionary<string, bool>> PrefetchAsync(IEnumerable<string> flagNames, FeatureFlagsContext context, CancellationToken ct = default);

        /// <summary>
        /// Clears all cached values so later lookups go back to the backend.
        /// </summary>
        void InvalidateAll();
    }
}
