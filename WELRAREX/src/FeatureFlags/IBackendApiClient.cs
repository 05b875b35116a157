using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WELRAREX.FeatureFlags
{
    public interface IBackendApiClient
    {
        /// <summary>
        /// Implementations return the backend's evaluation context, which PostFlagsAsync later
        /// sends back.
        /// </summary>
        Task<FeatureFlagsBackendResponse> GetContextAsync(CancellationToken ct);

        Task<BackendFlagsResult> PostFlagsAsync(IReadOnlyCollection<string> flagNames, FeatureFlagsBackendResponse cachedContext, CancellationToken ct);
    }
}
