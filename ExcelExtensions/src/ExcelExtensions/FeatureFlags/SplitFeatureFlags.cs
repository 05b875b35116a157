using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the Split pipeline.
    /// The host calls <see cref="Initialize"/> at addin startup with a flag
    /// lookup predicate; consumers gate behaviour with a static
    /// <c>Is*Enabled</c> property.
    /// </summary>
    public static class SplitFeatureFlags
    {
        /// <summary>
        /// Flag key for the values-only inert behaviour.
        /// </summary>
        public const string ValuesOnlyInertFlag = "split__values_only_inert";

        /// <summary>
        /// While this is null the flag reads OFF.
        /// </summary>
        private static volatile Func<string, bool> _hasFlag;

        /// <summary>
        /// Initializes the flag-resolution callback used to check flag state.
        /// </summary>
        /// <param name="hasFlagPredicate">Function that returns true if a flag is enabled.</param>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            _hasFlag = hasFlagPredicate;
        }

        /// <summary>
        /// True when the values-only inert behaviour is enabled. Default OFF.
        /// </summary>
        public static bool IsValuesOnlyInertEnabled => _hasFlag?.Invoke(ValuesOnlyInertFlag) ?? false;
    }
}
