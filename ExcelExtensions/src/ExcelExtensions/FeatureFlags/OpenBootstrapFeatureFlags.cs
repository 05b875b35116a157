using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the scan / bootstrap pipeline.
    /// The host calls <see cref="Initialize"/> at addin startup with a flag
    /// lookup predicate; consumers gate behaviour with a static
    /// <c>Is*Enabled</c> property.
    /// </summary>
    public static class OpenBootstrapFeatureFlags
    {
        /// <summary>
        /// Flag key for bootstrapping the scan of open workbooks on load.
        /// </summary>
        public const string BootstrapOpenWorkbooksFlag = "addin__bootstrap_open_workbooks_on_load";

        private static volatile Func<string, bool> _hasFlag;

        /// <summary>
        /// Wires the host's flag lookup into the client. Call once at addin startup.
        /// </summary>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            _hasFlag = hasFlagPredicate;
        }

        /// <summary>
        /// True when open workbooks are bootstrapped on load. Default OFF.
        /// </summary>
        public static bool IsBootstrapOpenWorkbooksEnabled => _hasFlag?.Invoke(BootstrapOpenWorkbooksFlag) ?? false;
    }
}
