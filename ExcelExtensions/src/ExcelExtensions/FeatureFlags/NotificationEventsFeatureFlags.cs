using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>Client-resolved gate for the notification event stream.
    /// Default OFF.</summary>
    public static class NotificationEventsFeatureFlags
    {
        /// <summary>
        /// The key read by Refresh. IsEnabled only returns the value Refresh cached.
        /// </summary>
        public const string NotificationEventsFlag = "addin_com__notification_events";

        private static readonly object _gate = new object();
        private static volatile Func<string, bool> _hasFlag;
        private static volatile bool _enabled;
        /// <summary>
        /// Increased by every Initialize, Invalidate and Reset, so a Refresh that started before
        /// one of them does not publish its result.
        /// </summary>
        private static int _generation;

        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            // The cached value goes back to OFF until the next Refresh.
            lock (_gate) { _generation++; _hasFlag = hasFlagPredicate; _enabled = false; }
        }

        /// <summary>Re-read the flag and cache it; returns the new value, or
        /// false when the read was superseded.</summary>
        public static bool Refresh()
        {
            // The generation is taken before the predicate call so it can be checked again
            // afterwards.
            int gen;
            lock (_gate) { gen = _generation; }
            Func<string, bool> f = _hasFlag;
            // The predicate runs outside the lock, so a slow host does not block Initialize or
            // Invalidate. An exception from it propagates and caches nothing.
            bool v = f != null && f(NotificationEventsFlag);
            lock (_gate)
            {
                // A read that was overtaken returns false even if the flag was ON.
                if (gen != _generation) return false; // superseded mid-read
                _enabled = v;
                return v;
            }
        }

        /// <summary>True when the notification pipeline should run.</summary>
        public static bool IsEnabled => _enabled;

        /// <summary>Fail-safe OFF.</summary>
        public static void Invalidate() { lock (_gate) { _generation++; _enabled = false; } }

        /// <summary>
        /// Returns to the unwired, OFF state and cancels any Refresh in flight.
        /// </summary>
        public static void Reset() { lock (_gate) { _generation++; _hasFlag = null; _enabled = false; } }
    }
}
