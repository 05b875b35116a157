/*
 * Top-level performance report for one document: who ran it and which document and version, plus
 * separate refresh and drill-down summaries.
 */
using Newtonsoft.Json;
using Talvezo.DotNet.Utils.Date;
using System.Collections.Concurrent;

namespace AddinInterfaces.Models.Performance
{
    public class PerformanceSummary
    {
        public string FileBoxName { get; set; }
        public string UserName { get; set; }
        public int DocumentVersionId { get; set; }
        public int DocumentId { get; set; }
        public RefreshPerformanceSummary Refresh { get; set; } = new RefreshPerformanceSummary();
        public DrillDownPerformanceSummary DrillDown { get; set; } = new DrillDownPerformanceSummary();
    }
}
