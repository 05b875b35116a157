/*
 * Decides whether a widget's metric may be drilled into, returning a verdict with a user-facing
 * reason when refused. Only an explicit DrillDownEnabled of false refuses; a missing widget,
 * missing MetricInfo or null flag is allowed.
 */
using System;
using AddinInterfaces.Models.Widgets;
namespace AddinInterfaces.Models.Functions
{
    public sealed class MetricDrillVerdict
    {
        MetricDrillVerdict(bool drillable, string reason)
        {
            Drillable = drillable;
            Reason = reason;
        }
        public static MetricDrillVerdict Refused(string reason) => new MetricDrillVerdict(false, reason);
        public bool Drillable { get; }
        public string Reason { get; }
        public static readonly MetricDrillVerdict Allowed = new MetricDrillVerdict(true, null);
    }
    public static class MetricDrillGate
    {
        public const string ProcessingReason = "it is being recalculated";
        public const string ErrorReason = "its last refresh failed";
        public const string NotReadyReason = "its data isn't ready";
        public static MetricDrillVerdict Evaluate(Widget widget)
        {
            var metric = widget?.MetricInfo;
            if (metric is not { DrillDownEnabled: false })
                return MetricDrillVerdict.Allowed;
            // A trimmed source warning takes precedence over any status-based reason.
            if (!string.IsNullOrWhiteSpace(metric.SourceWarning))
                return MetricDrillVerdict.Refused(metric.SourceWarning.Trim());
            // Status is trimmed and upper-cased, so " processing " matches PROCESSING; null, empty
            // or unknown statuses give NotReadyReason.
            return (metric.Status ?? string.Empty).Trim().ToUpperInvariant() switch
            {
                "PROCESSING" => MetricDrillVerdict.Refused(ProcessingReason),
                "ERROR" => MetricDrillVerdict.Refused(ErrorReason),
                _ => MetricDrillVerdict.Refused(NotReadyReason),
            };
        }
    }
}
