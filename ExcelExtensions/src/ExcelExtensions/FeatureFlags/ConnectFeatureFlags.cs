using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the Connect pipeline. The host
    /// pushes a predicate at addin startup, and consumers read static booleans.
    /// All flags default OFF.
    /// </summary>
    public static class ConnectFeatureFlags
    {
        /// <summary>
        /// Flag key for copying OneDrive workbooks to a local staging copy on connect.
        /// </summary>
        public const string OneDriveCacheCopyOnConnectFlag = "addin_com__onedrive_cache_copy_on_connect";

        /// <summary>
        /// Stays null until Initialize runs, and while null the flag reads OFF. Volatile lets
        /// readers on other threads see a newly set predicate.
        /// </summary>
        private static volatile Func<string, bool> _hasFlag;

        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            _hasFlag = hasFlagPredicate;
        }

        /// <summary>Default OFF; a failing lookup resolves to OFF.</summary>
        public static bool IsOneDriveCacheCopyOnConnectEnabled
        {
            get
            {
                try
                {
                    // The predicate is called on every read, so each read asks the host again.
                    return _hasFlag?.Invoke(OneDriveCacheCopyOnConnectFlag) ?? false;
                }
                catch (Exception ex)
                {
                    // Only the exception type is logged, and the read falls back to OFF.
                    LogHelper.Warn($"{nameof(ConnectFeatureFlags)}.{nameof(IsOneDriveCacheCopyOnConnectEnabled)} failed ({ex.GetType().Name})");
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns to the unwired state, in which the flag reads OFF.
        /// </summary>
        public static void Reset()
        {
            _hasFlag = null;
        }
    }
}
