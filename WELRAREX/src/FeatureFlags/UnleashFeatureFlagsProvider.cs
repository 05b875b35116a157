using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SyncInterfaces.Interfaces;

namespace WELRAREX.FeatureFlags
{
    /// <summary>
    /// Process-wide holder of the active feature flag source; before Initialize, or after Reset, it
    /// answers through NullFeatureFlags.
    /// </summary>
    public static class UnleashFeatureFlagsProvider
    {
        private static readonly object _gate = new object();

        private static readonly IFeatureFlags _null = new NullFeatureFlags();

        /// <summary>
        /// Volatile so readers outside the lock see the newest instance set by Initialize or Reset.
        /// </summary>
        private static volatile IFeatureFlags _current;

        public static IFeatureFlags Current => _current ?? _null;

        public static bool IsEnabled(string flagName, FeatureFlagsContext context)
        {
            return Current.IsEnabled(flagName, context);
        }

        public static bool TryGetCachedEnabled(string flagName, FeatureFlagsContext context, out bool enabled)
        {
            // Only async-capable instances keep a cache; any other instance reports a miss with
            // enabled set to false.
            if (Current is IFeatureFlagsAsync async)
            {
                return async.TryGetCachedEnabled(flagName, context, out enabled);
            }

            enabled = false;
            return false;
        }

        public static Task PrefetchAsync(IEnumerable<string> flagNames, FeatureFlagsContext context, CancellationToken ct = default)
        {
            if (flagNames == null)
            {
                return Task.CompletedTask;
            }

            // A null result from a non-async instance falls back to a completed task, so callers
            // can always await the return value.
            return ((_current as IFeatureFlagsAsync)?.PrefetchAsync(flagNames, context, ct))
                ?? Task.CompletedTask;
        }

        public static IFeatureFlags Initialize(IAppContext appContext, FeatureFlagsOptions opts = null)
        {
            if (appContext == null)
            {
                throw new ArgumentNullException(nameof(appContext));
            }

            // Each call replaces the current instance, which starts with an empty cached context
            // and so loses earlier cached values.
            lock (_gate)
            {
                _current = new BackendProxyFeatureFlags(
                    new SyncServerBackendApiClient(appContext),
                    opts,
                    nowUtc: null);

                return _current;
            }
        }

        public static void InvalidateInstance()
        {
            (_current as IFeatureFlagsAsync)?.InvalidateAll();
        }

        public static void Reset()
        {
            lock (_gate)
            {
                _current = null;
            }
        }

        /// <summary>
        /// Builds a separate instance without touching Current.
        /// </summary>
        public static IFeatureFlags Create(IAppContext appContext, FeatureFlagsOptions opts = null)
        {
            if (appContext == null)
            {
                throw new ArgumentNullException(nameof(appContext));
            }

            return new BackendProxyFeatureFlags(
                new SyncServerBackendApiClient(appContext),
                opts,
                nowUtc: null);
        }
    }
}
