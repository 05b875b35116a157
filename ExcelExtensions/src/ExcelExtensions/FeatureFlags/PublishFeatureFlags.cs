using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using System;

#pragma warning disable 1591

namespace ExcelExtensions.FeatureFlags
{
    /// <summary>
    /// Client-resolved feature flags consumed by the publish / upload
    /// pipeline. The host pushes a predicate at addin startup, and consumers
    /// read static booleans. All flags default OFF.
    /// </summary>
    public static class PublishFeatureFlags
    {
        /// <summary>
        /// Flag key for completing the workbook upload before widget resolution.
        /// </summary>
        public const string UploadBeforeWidgetFlag = "publish__upload_before_widget";

        /// <summary>
        /// Flag key for allowing publish of embedded charts.
        /// </summary>
        public const string ConnectEmbedChartFlag = "publish__connect_embed_chart";

        private static volatile Func<string, bool> _hasFlag;

        /// <summary>
        /// Wires the host's flag lookup into the client. Call once at addin startup.
        /// </summary>
        public static void Initialize(Func<string, bool> hasFlagPredicate)
        {
            _hasFlag = hasFlagPredicate;
        }

        /// <summary>
        /// True when the workbook upload completes before widget resolution. Default OFF.
        /// </summary>
        public static bool IsUploadBeforeWidgetEnabled =>
            _hasFlag?.Invoke(UploadBeforeWidgetFlag) ?? false;

        /// <summary>
        /// True when publish may proceed for an embedded chart. Default OFF;
        /// a failing lookup resolves to OFF.
        /// </summary>
        public static bool IsConnectEmbedChartEnabled
        {
            get
            {
                try
                {
                    return _hasFlag?.Invoke(ConnectEmbedChartFlag) ?? false;
                }
                catch (Exception ex)
                {
                    ExceptionUtils.LogExceptionError(ex, $"{nameof(PublishFeatureFlags)}.{nameof(IsConnectEmbedChartEnabled)}");
                    return false;
                }
            }
        }

        public static void Reset()
        {
            _hasFlag = null;
        }
    }
}
