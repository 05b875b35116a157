using System;
using System.Collections.Generic;
using ExcelExtensions.FeatureFlags;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>ExcelExtensions feature flags: the host wires a lookup with Initialize, the Is...Enabled reads follow it.</summary>
    [Collection("ExcelFeatureFlags")]
    public class ExcelFeatureFlagsTests
    {
        static ExcelFeatureFlagsTests() => ExcelStandIn.Init();

        [Fact]
        public void FlagsReadTheHostLookup()
        {
            var on = new HashSet<string> { "dynamic_range__anchor_row", "publish__connect_embed_chart", "addin__scan_in_progress_indication", "mixpanel__com_scan_progress", "split__values_only_inert" };
            Func<string, bool> lookup = on.Contains;
            try
            {
                DynamicRangeFeatureFlags.Initialize(lookup);
                PublishFeatureFlags.Initialize(lookup);
                SplitFeatureFlags.Initialize(lookup);
                MetricFeatureFlags.Initialize(lookup);
                ScanIndicationFeatureFlags.Initialize(lookup);
                ScanProgressAnalyticsFeatureFlags.Initialize(lookup);

                Assert.True(DynamicRangeFeatureFlags.IsAnchorRowEnabled);
                Assert.False(DynamicRangeFeatureFlags.IsNullAsBlankEnabled);
                Assert.True(PublishFeatureFlags.IsConnectEmbedChartEnabled);
                Assert.False(PublishFeatureFlags.IsUploadBeforeWidgetEnabled);
                Assert.True(SplitFeatureFlags.IsValuesOnlyInertEnabled);
                Assert.False(MetricFeatureFlags.IsExcelFunctionsEnabled);

                // the cached flags read OFF until Refresh, and again after Invalidate
                Assert.False(ScanIndicationFeatureFlags.IsScanInProgressIndicationEnabled);
                Assert.True(ScanIndicationFeatureFlags.Refresh());
                Assert.True(ScanIndicationFeatureFlags.IsScanInProgressIndicationEnabled);
                ScanIndicationFeatureFlags.Invalidate();
                Assert.False(ScanIndicationFeatureFlags.IsScanInProgressIndicationEnabled);
                Assert.True(ScanProgressAnalyticsFeatureFlags.Refresh());
                Assert.True(ScanProgressAnalyticsFeatureFlags.IsEnabled);

                // Reset unwires the lookup
                PublishFeatureFlags.Reset();
                Assert.False(PublishFeatureFlags.IsConnectEmbedChartEnabled);
            }
            finally
            {
                DynamicRangeFeatureFlags.Initialize(null);
                SplitFeatureFlags.Initialize(null);
                MetricFeatureFlags.Initialize(null);
                ScanIndicationFeatureFlags.Reset();
                ScanProgressAnalyticsFeatureFlags.Reset();
            }
        }

        [Fact]
        public void FailingLookupReadsOff()
        {
            Func<string, bool> broken = name => throw new InvalidOperationException(name);
            try
            {
                ConnectFeatureFlags.Initialize(broken);
                PublishFeatureFlags.Initialize(broken);
                ScanProgressAnalyticsFeatureFlags.Initialize(broken);
                NotificationEventsFeatureFlags.Initialize(broken);

                Assert.False(ConnectFeatureFlags.IsOneDriveCacheCopyOnConnectEnabled);
                Assert.False(PublishFeatureFlags.IsConnectEmbedChartEnabled);
                Assert.False(ScanProgressAnalyticsFeatureFlags.Refresh());
                // these two let the host's error through
                Assert.Throws<InvalidOperationException>(() => NotificationEventsFeatureFlags.Refresh());
                DrillDownFeatureFlags.Initialize(broken);
                Assert.Throws<InvalidOperationException>(() => DrillDownFeatureFlags.IsPrecedentTextWalkEnabled);
            }
            finally
            {
                ConnectFeatureFlags.Reset();
                PublishFeatureFlags.Reset();
                ScanProgressAnalyticsFeatureFlags.Reset();
                NotificationEventsFeatureFlags.Reset();
                DrillDownFeatureFlags.Initialize(null);
            }
        }
    }
}
