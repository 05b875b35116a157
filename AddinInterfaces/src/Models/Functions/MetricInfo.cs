/*
 * Carries a metric's status, source warning, nullable drill-down flag and update time as settable
 * properties.
 */
using System;
namespace AddinInterfaces.Models.Functions
{
    public class MetricInfo
    {
        public MetricInfo() { }
        public string Status { get; set; }
        public string SourceWarning { get; set; }
        public Boolean? DrillDownEnabled { get; set; }
        public string UpdatedAt { get; set; }
    }
}
