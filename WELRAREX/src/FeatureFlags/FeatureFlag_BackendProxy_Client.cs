/*
 * Answers boolean feature-flag queries by posting flag names to a backend API client and caching
 * each answer for a fixed time under a key built from the caller's deployment, organization, user
 * and flag name. A single backend context, fetched once through GetContextAsync under a one-slot
 * semaphore, is shared by all callers and sent with every flags POST; a 401 replaces it and
 * retries the POST once. The blocking IsEnabled runs the async path on the thread pool and gives
 * up after a configured wait, falling back to a configured default. NullFeatureFlags is a
 * stand-alone implementation that answers false or empty to everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WELRAREX.FeatureFlags
{
    /// <summary>
    /// The whole instance is cached as the shared context and passed as-is to PostFlagsAsync; its
    /// object identity is what InvalidateContextAsync compares after a 401.
    /// </summary>
    public sealed record FeatureFlagsBackendResponse(
        [property: JsonProperty("context")]                                 FeatureFlagWireContext Context,
        [property: JsonProperty("jwt")]     string Jwt);

    /// <summary>Options tuning flag cache TTL and sync-wait behavior.</summary>
    public sealed record FeatureFlagsOptions
    {
        /// <summary>
        /// Every successful POST stamps all returned flags with now plus this value, so flags
        /// fetched together also expire together.
        /// </summary>
        public TimeSpan FlagTtl { get; init; } = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Only the blocking IsEnabled waits this long; the async methods have no timeout of their
        /// own.
        /// </summary>
        public TimeSpan SyncWait { get; init; } = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Returned by IsEnabled and IsEnabledAsync on rejected arguments, and by IsEnabled on
        /// timeout or exception, but not when the backend simply omits a flag.
        /// </summary>
        public bool DefaultOnTimeout { get; init; } = false;
    }

    public sealed record FeatureFlagWireContext(
        [property: JsonProperty("deployment")]     string Deployment,
        [property: JsonProperty("organizationId")] string OrganizationId,
        [property: JsonProperty("userId")]         string UserId);

    /// <summary>Parsed apps-backend flags response. StatusCode is surfaced so the client can retry once on 401.</summary>
    public sealed class BackendFlagsResult
    {
        public BackendFlagsResult(int statusCode, IReadOnlyDictionary<string, bool> flags)
        {
            StatusCode = statusCode;
            Flags = flags;
        }

        /// <summary>
        /// FetchAsync checks this only for 401; any other code is accepted as long as Flags is
        /// non-null.
        /// </summary>
        public int StatusCode { get; }

        /// <summary>Enabled map from the backend.</summary>
        public IReadOnlyDictionary<string, bool> Flags { get; }
    }

    public sealed class BackendProxyFeatureFlags : IFeatureFlags, IFeatureFlagsAsync
    {
        private readonly IBackendApiClient _client;
        private readonly FeatureFlagsOptions _opts;
        private readonly Func<DateTime> _nowUtc;

        /// <summary>
        /// Null means never fetched, invalidated, or the last GetContextAsync failed; it is set
        /// under _contextLock everywhere except InvalidateAll.
        /// </summary>
        private FeatureFlagsBackendResponse _cachedContext;
        private readonly SemaphoreSlim _contextLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by the caller's FeatureFlagsContext, not by the backend context sent in the
        /// request, and written from FetchAsync without any lock.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<CacheKey, CachedFlag> _flagCache
            = new System.Collections.Concurrent.ConcurrentDictionary<CacheKey, CachedFlag>();

        public BackendProxyFeatureFlags(IBackendApiClient client, FeatureFlagsOptions opts = null, Func<DateTime> nowUtc = null)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _opts = opts ?? new FeatureFlagsOptions();
            // The same clock both stamps expiry in FetchAsync and checks it in TryGetCached, so a
            // supplied clock controls all TTL behavior.
            _nowUtc = nowUtc ?? (() => DateTime.UtcNow);
        }

        /// <summary>
        /// Context is checked before the flag name, so with both invalid the reason reports the
        /// null context.
        /// </summary>
        private static bool IsValidArgs(string flagName, FeatureFlagsContext context, out string reason)
        {
            if (context == null) { reason = "context is null"; return false; }
            if (string.IsNullOrWhiteSpace(flagName)) { reason = "flagName is null or empty"; return false; }
            reason = null;
            return true;
        }

        /// <summary>
        /// The continuation runs only when the task faults and reads its Exception, so a fetch
        /// abandoned after a timeout does not leave an unobserved faulted task behind.
        /// </summary>
        private static void ObserveFault(Task task)
        {
            task.ContinueWith(t => { var _ = t.Exception; },
                CancellationToken.None,
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        // ---------------- Public API (both shapes) ----------------

        public bool IsEnabled(string flagName, FeatureFlagsContext context)
        {
            if (!IsValidArgs(flagName, context, out var reason))
            {
                Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                    $"FeatureFlags: IsEnabled rejected — {reason}; returning {_opts.DefaultOnTimeout}");
                return _opts.DefaultOnTimeout;
            }

            // A cache hit returns without starting a task, so warm flags never pay the thread-pool
            // hop or the wait.
            if (TryGetCached(context, flagName, out var cached))
                return cached;

            using (var cts = new CancellationTokenSource())
            {
                try
                {
                    // Task.Run moves the async work off the calling thread, so blocking on it here
                    // cannot deadlock on a captured synchronization context.
                    var task = Task.Run(() => IsEnabledAsync(flagName, context, cts.Token));
                    // If the task faults within the wait, Wait throws an AggregateException, which
                    // the catch below turns into the default.
                    if (task.Wait(_opts.SyncWait))
                        return task.Result;

                    Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                        $"FeatureFlags: IsEnabled('{flagName}') timed out after {_opts.SyncWait.TotalMilliseconds}ms, returning {_opts.DefaultOnTimeout}");
                    // The token reaches context and flag calls, so cancelling stops them early; if
                    // they finish anyway their results still land in the cache for the next
                    // caller.
                    cts.Cancel();
                    ObserveFault(task);
                    return _opts.DefaultOnTimeout;
                }
                catch (Exception ex)
                {
                    Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                        $"FeatureFlags: IsEnabled('{flagName}') failed, returning {_opts.DefaultOnTimeout}. {ex.GetBaseException()}");
                    return _opts.DefaultOnTimeout;
                }
            }
        }

        /// <summary>
        /// Never touches the network; enabled stays false whenever this returns false, including
        /// for invalid arguments or an expired entry.
        /// </summary>
        public bool TryGetCachedEnabled(string flagName, FeatureFlagsContext context, out bool enabled)
        {
            enabled = false;
            if (!IsValidArgs(flagName, context, out _)) return false;
            return TryGetCached(context, flagName, out enabled);
        }

        public async Task<bool> IsEnabledAsync(string flagName, FeatureFlagsContext context, CancellationToken ct = default)
        {
            if (!IsValidArgs(flagName, context, out var reason))
            {
                Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                    $"FeatureFlags: IsEnabledAsync rejected — {reason}; returning {_opts.DefaultOnTimeout}");
                return _opts.DefaultOnTimeout;
            }
            if (TryGetCached(context, flagName, out var cached))
                return cached;

            var fetched = await FetchAsync(new[] { flagName }, context, ct).ConfigureAwait(false);
            // A flag the backend did not return, or an empty result from a failed fetch, yields
            // false rather than DefaultOnTimeout.
            return fetched.TryGetValue(flagName, out var v) && v;
        }

        public async Task<IReadOnlyDictionary<string, bool>> PrefetchAsync(
            IEnumerable<string> flagNames,
            FeatureFlagsContext context,
            CancellationToken ct = default)
        {
            // A null list throws while a null context only logs and returns empty, unlike
            // IsEnabled, which falls back to DefaultOnTimeout.
            if (flagNames == null) throw new ArgumentNullException(nameof(flagNames));
            if (context == null)
            {
                Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                    "FeatureFlags: PrefetchAsync rejected — context is null; returning empty.");
                return new Dictionary<string, bool>();
            }
            // Blank names are dropped and duplicates removed with the default, case-sensitive
            // string comparison, so ["a","a"," "] posts just ["a"].
            var names = System.Linq.Enumerable.Distinct(
                System.Linq.Enumerable.Where(flagNames, n => !string.IsNullOrWhiteSpace(n))).ToArray();
            if (names.Length == 0) return new Dictionary<string, bool>();

            // Skips the cache entirely: every call posts all names and refreshes their expiry.
            return await FetchAsync(names, context, ct).ConfigureAwait(false);
        }

        public void InvalidateAll()
        {
            _flagCache.Clear();
            // Volatile.Write publishes the null without taking _contextLock, so the next
            // EnsureContextAsync fast path sees it and refetches.
            System.Threading.Volatile.Write(ref _cachedContext, null);
        }

        // ---------------- Internals ----------------

        private bool TryGetCached(FeatureFlagsContext context, string flagName, out bool enabled)
        {
            enabled = false;
            var key = MakeKey(context, flagName);
            if (!_flagCache.TryGetValue(key, out var cached)) return false;
            // Expiry is inclusive: a flag fetched at T with a five-minute TTL misses at exactly
            // T+5min, and the stale entry is removed so the dictionary does not keep it.
            if (cached.ExpiresUtc <= _nowUtc()) { _flagCache.TryRemove(key, out _); return false; }
            enabled = cached.Enabled;
            return true;
        }

        private async Task<IReadOnlyDictionary<string, bool>> FetchAsync(
            string[] flagNames, FeatureFlagsContext context, CancellationToken ct)
        {
            // Single-flight the context fetch so a burst of parallel callers does
            // not amplify into N context calls.
            await EnsureContextAsync(ct).ConfigureAwait(false);
            // Snapshotting lets the 401 path invalidate exactly the context this request used,
            // even if another caller replaces it meanwhile.
            var ctxSnapshot = _cachedContext;
            // Null here means GetContextAsync failed and was logged, so the caller gets an empty
            // map instead of an exception.
            if (ctxSnapshot == null) return new Dictionary<string, bool>();

            BackendFlagsResult flagsResult;
            try
            {
                // Cancellation is rethrown only when this call's own token was cancelled; any
                // other exception, including a cancellation from inside the client, is logged and
                // returns empty.
                flagsResult = await _client.PostFlagsAsync(flagNames, ctxSnapshot, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
            catch (Exception ex)
            {
                Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                    $"FeatureFlags: PostFlagsAsync failed for [{string.Join(",", flagNames)}]. {ex}");
                return new Dictionary<string, bool>();
            }

            // On 401, drop the cached context (if it's still the one we used) and retry once.
            if (flagsResult.StatusCode == 401)
            {
                Talvezo.DotNet.Utils.Logging.LogHelper.Info(
                    "FeatureFlags: 401 on flags POST, refreshing context and retrying once.");
                // Invalidating, re-ensuring and re-reading happen in this order so concurrent 401s
                // collapse to one context refetch under the lock.
                await InvalidateContextAsync(ctxSnapshot, ct).ConfigureAwait(false);
                await EnsureContextAsync(ct).ConfigureAwait(false);
                var refreshed = _cachedContext;
                // The retry happens at most once; a second 401 that still carries a non-null Flags
                // map is cached like any other response.
                if (refreshed == null) return new Dictionary<string, bool>();

                try
                {
                    flagsResult = await _client.PostFlagsAsync(flagNames, refreshed, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
                catch (Exception ex)
                {
                    Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                        $"FeatureFlags: PostFlagsAsync retry failed for [{string.Join(",", flagNames)}]. {ex}");
                    return new Dictionary<string, bool>();
                }
            }

            // A null map is treated as a response without a body: nothing is cached, so the next
            // call asks the backend again.
            if (flagsResult.Flags == null)
            {
                Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                    $"FeatureFlags: POST returned {flagsResult.StatusCode} with no body for " +
                    $"[{string.Join(",", flagNames)}] (deployment={context.Deployment}, org={context.OrganizationId}, user={context.UserId}); not caching.");
                return new Dictionary<string, bool>();
            }

            var expiresUtc = _nowUtc() + _opts.FlagTtl;
            foreach (var kv in flagsResult.Flags)
            {
                // Keys use the caller's context, so any extra flags the backend returns beyond
                // those requested are cached too.
                var key = MakeKey(context, kv.Key);
                _flagCache[key] = new CachedFlag(kv.Value, expiresUtc);
            }
            // Returns the backend's own map object, not a copy.
            return flagsResult.Flags;
        }

        /// <summary>
        /// Returning with a null context is possible after a failed fetch; FetchAsync must re-read
        /// _cachedContext and handle null.
        /// </summary>
        private async Task EnsureContextAsync(CancellationToken ct)
        {
            // Fast path: another caller already populated; return the snapshot without blocking.
            if (_cachedContext != null) return;

            // WaitAsync throws OperationCanceledException if the token is cancelled while waiting,
            // before any fetch starts.
            await _contextLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Re-check under the lock so one caller does the work while the rest wait.
                if (_cachedContext != null) return;

                try
                {
                    // Callers queued on the lock see this value on their re-check and skip their
                    // own fetch.
                    _cachedContext = await _client.GetContextAsync(ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
                catch (Exception ex)
                {
                    Talvezo.DotNet.Utils.Logging.LogHelper.Warn(
                        $"FeatureFlags: GetContextAsync failed. {ex}");
                    // Failures are not cached, so the next caller retries the context fetch
                    // immediately.
                    _cachedContext = null;
                }
            }
            finally { _contextLock.Release(); }
        }

        // On a 401 we drop only the specific context we snapshotted, so a concurrent
        // caller that already observed a fresher context is not clobbered.
        private async Task InvalidateContextAsync(FeatureFlagsBackendResponse stale, CancellationToken ct)
        {
            await _contextLock.WaitAsync(ct).ConfigureAwait(false);
            // Reference comparison, not record equality, decides whether the stale snapshot is
            // still current.
            try { if (ReferenceEquals(_cachedContext, stale)) _cachedContext = null; }
            finally { _contextLock.Release(); }
        }

        /// <summary>
        /// A null deployment becomes the empty string, so contexts with null and "" deployment
        /// share cache entries.
        /// </summary>
        private static CacheKey MakeKey(FeatureFlagsContext ctx, string flagName)
            => new(ctx.Deployment ?? string.Empty, ctx.OrganizationId, ctx.UserId, flagName);

        private readonly struct CacheKey : IEquatable<CacheKey>
        {
            public CacheKey(string deployment, int organizationId, int userId, string flagName)
            {
                Deployment = deployment;
                OrganizationId = organizationId;
                UserId = userId;
                FlagName = flagName;
            }
            public string Deployment { get; }
            public int OrganizationId { get; }
            public int UserId { get; }
            public string FlagName { get; }

            /// <summary>
            /// Both strings are compared ordinally, so flag names differing only in case are
            /// separate entries.
            /// </summary>
            public bool Equals(CacheKey other)
                => OrganizationId == other.OrganizationId
                   && UserId == other.UserId
                   && string.Equals(Deployment, other.Deployment, StringComparison.Ordinal)
                   && string.Equals(FlagName, other.FlagName, StringComparison.Ordinal);

            public override bool Equals(object obj) => obj is CacheKey k && Equals(k);

            public override int GetHashCode()
            {
                // unchecked lets the multiply-and-add wrap on overflow instead of throwing;
                // string.GetHashCode matches the ordinal equality above.
                unchecked
                {
                    int h = 17;
                    h = h * 31 + (Deployment?.GetHashCode() ?? 0);
                    h = h * 31 + OrganizationId;
                    h = h * 31 + UserId;
                    h = h * 31 + (FlagName?.GetHashCode() ?? 0);
                    return h;
                }
            }
        }

        /// <summary>
        /// Immutable value stored whole in the dictionary; an update replaces the entry rather than
        /// mutating it.
        /// </summary>
        private readonly struct CachedFlag
        {
            public CachedFlag(bool enabled, DateTime expiresUtc)
            {
                Enabled = enabled;
                ExpiresUtc = expiresUtc;
            }
            public bool Enabled { get; }
            public DateTime ExpiresUtc { get; }
        }
    }

    /// <summary>
    /// Context for a feature flag evaluation.
    /// </summary>
    public sealed record FeatureFlagsContext(int OrganizationId, int UserId, string Deployment);

    /// <summary>
    /// Every query answers false, no cached value is ever reported, prefetch returns an empty map,
    /// and invalidation does nothing.
    /// </summary>
    public sealed class NullFeatureFlags : IFeatureFlags, IFeatureFlagsAsync
    {
        public bool IsEnabled(string flagName, FeatureFlagsContext context) => false;
        public Task<bool> IsEnabledAsync(string flagName, FeatureFlagsContext context, CancellationToken ct = default)
            => Task.FromResult(false);
        public bool TryGetCachedEnabled(string flagName, FeatureFlagsContext context, out bool enabled)
        {
            enabled = false;
            return false;
        }
        public Task<IReadOnlyDictionary<string, bool>> PrefetchAsync(
            IEnumerable<string> flagNames, FeatureFlagsContext context, CancellationToken ct = default)
            => Task.FromResult<IReadOnlyDictionary<string, bool>>(new Dictionary<string, bool>());
        public void InvalidateAll() { }
    }
}
