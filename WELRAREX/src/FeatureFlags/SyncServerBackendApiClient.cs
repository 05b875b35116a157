using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Newtonsoft.Json;
using RestSharp;
using SyncInterfaces.Interfaces;

namespace WELRAREX.FeatureFlags
{
    /// <summary>
    /// IBackendApiClient implementation that uses the process-wide
    /// IAppContext.RestClient and supports cancellation (ExecuteTaskAsyncEx
    /// with a CancellationToken).
    /// </summary>
    public sealed class SyncServerBackendApiClient : IBackendApiClient
    {
        private const string ContextPath = "/api/feature-flags/context";
        private const string FlagsPathTemplate = "/api/feature-flags/{0}";

        private readonly IAppContext _appContext;

        public SyncServerBackendApiClient(IAppContext appContext)
        {
            _appContext = appContext ?? throw new ArgumentNullException(nameof(appContext));
        }

        /// <summary>
        /// Throws InvalidOperationException on a non-success status, a null body or a body without
        /// a context; callers get no partial result.
        /// </summary>
        public async Task<FeatureFlagsBackendResponse> GetContextAsync(CancellationToken ct)
        {
            var client = GetClient();
            // Clones the shared request settings so disabling compression here does not change
            // requests made elsewhere through the app context.
            var settings = _appContext.RequestSettings.Clone();
            settings.AllowRestRequestCompression = false;
            var request = new RestRequestEx(ContextPath, Method.GET, settings);

            var response = await client.ExecuteTaskAsyncEx(request, ct).ConfigureAwait(false);

            if (!response.IsSuccessful())
            {
                throw new InvalidOperationException(
                    $"FeatureFlags context fetch failed: {response.StatusCode} {response.ErrorMessage}");
            }

            var body = JsonConvert.DeserializeObject<FeatureFlagsBackendResponse>(response.Content);
            if (body == null)
            {
                throw new InvalidOperationException("FeatureFlags context response deserialized to null.");
            }

            if (body.Context == null)
            {
                throw new InvalidOperationException("FeatureFlags context response is missing the 'context' field.");
            }

            return body;
        }

        public async Task<BackendFlagsResult> PostFlagsAsync(IReadOnlyCollection<string> flagNames, FeatureFlagsBackendResponse cachedContext, CancellationToken ct)
        {
            if (flagNames == null)
            {
                throw new ArgumentNullException(nameof(flagNames));
            }

            if (flagNames.Count == 0)
            {
                throw new ArgumentException("at least one flag name is required", nameof(flagNames));
            }

            if (cachedContext == null)
            {
                throw new ArgumentNullException(nameof(cachedContext));
            }

            var client = GetClient();
            var settings = _appContext.RequestSettings.Clone();
            settings.AllowRestRequestCompression = false;

            // Each flag name is escaped on its own before joining, so commas and slashes inside a
            // name cannot break the path; for example "a b" and "c" become "a%20b,c".
            var joined = string.Join(",", flagNames.Select(Uri.EscapeDataString));
            var resource = string.Format(FlagsPathTemplate, joined);

            var request = new RestRequestEx(resource, Method.POST, settings);

            request.AddParameter(
                GeneralUtils.APPLICATION_JSON,
                JsonConvert.SerializeObject(cachedContext),
                ParameterType.RequestBody);

            var response = await client.ExecuteTaskAsyncEx(request, ct).ConfigureAwait(false);

            int statusInt = (int)response.StatusCode;

            // A 401 is returned as a result with null flags instead of being logged, so the caller
            // can tell an auth failure apart from other errors.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                return new BackendFlagsResult(statusInt, null);
            }

            if (!response.IsSuccessful())
            {
                LogHelper.Warn($"FeatureFlags: POST {resource} returned {response.StatusCode}: {response.ErrorMessage}");
                // A status of 0 means no HTTP response was received; it is reported as 599 so
                // callers always see a nonzero failure code.
                return new BackendFlagsResult(statusInt == 0 ? 599 : statusInt, null);
            }

            var flags = JsonConvert.DeserializeObject<Dictionary<string, bool>>(response.Content);

            // A success with a null body becomes an empty dictionary, so a successful result never
            // carries null flags.
            return new BackendFlagsResult(statusInt, flags ?? new Dictionary<string, bool>());
        }

        /// <summary>
        /// ExecuteTaskAsyncEx with a cancellation token is only on RestClientEx, so any other
        /// client type fails fast here.
        /// </summary>
        private RestClientEx GetClient()
        {
            if (!(_appContext.RestClient is RestClientEx rc))
            {
                throw new InvalidOperationException(
                    "FeatureFlags: IAppContext.RestClient is not a RestClientEx; cannot use ExecuteTaskAsyncEx.");
            }

            return rc;
        }
    }
}
