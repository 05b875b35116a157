using System;
using SyncInterfaces.Interfaces;

namespace WELRAREX.FeatureFlags
{
    /// <summary>
    /// Static bootstrap / lazy singleton for synchronous flag consumers.
    /// </summary>
    public static class FeatureFlagsBootstrap
    {
        /// <summary>
        /// One shared default, so uninitialized reads never allocate and always return the same
        /// object.
        /// </summary>
        private static readonly IFeatureFlags _null = new NullFeatureFlags();
        private static readonly object _gate = new object();

        /// <summary>
        /// Volatile so a reader outside the lock sees a fully published instance after Initialize
        /// or Reset.
        /// </summary>
        private static volatile IFeatureFlags _instance;

        /// <summary>
        /// Returns the initialized implementation, or NullFeatureFlags when Initialize has not been called.
        /// Safe to call at any time and from any context.
        /// </summary>
        public static IFeatureFlags Instance
        {
            // Reads the volatile field once, so a concurrent Reset can't turn the null check and
            // the returned value into two different reads; callers get the shared default until
            // Initialize runs.
            get { return _instance ?? _null; }
        }

        /// <summary>
        /// Creates the shared implementation from the provided IAppContext.
        /// All subsequent calls to Instance return the same proxy instance.
        /// </summary>
        public static IFeatureFlags Initialize(IAppContext appContext, FeatureFlagsOptions opts = null)
        {
            if (appContext == null) throw new ArgumentNullException("appContext");
            lock (_gate)
            {
                // Every call replaces the shared instance with a new one, so a second Initialize
                // drops references held only through Instance.
                _instance = new BackendProxyFeatureFlags(new SyncServerBackendApiClient(appContext), opts, null);
                return _instance;
            }
        }

        /// <summary>
        /// Signals that cached flag values should be treated as stale and re-evaluated.
        /// </summary>
        public static void InvalidateInstance()
        {
            (_instance as IFeatureFlagsAsync)?.InvalidateAll();
        }

        /// <summary>
        /// Resets the singleton. For testing only.
        /// </summary>
        public static void Reset()
        {
            lock (_gate)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Creates a BackendProxyFeatureFlags wired to the provided IAppContext without touching the module-level singleton.
        /// </summary>
        public static IFeatureFlags Create(IAppContext appContext, FeatureFlagsOptions opts = null)
        {
            if (appContext == null) throw new ArgumentNullException("appContext");
            // The returned instance is owned by the caller and is never seen by Instance or
            // InvalidateInstance.
            return new BackendProxyFeatureFlags(new SyncServerBackendApiClient(appContext), opts, null);
        }
    }
}
