/*
 * Pairs an Excel range to highlight with the highlight features, name and report id of one report.
 */
using AddinInterfaces.Interfaces.Highlight;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Models.Reports
{
    public class HighlightReportObject : IHighlightObject
    {
        public Range RangeToHighlight { get; set; }

        public HighlightFeatures ShapeFeatures { get; set; }

        public string Name { get; set; }

        public int ReportId { get; set; }
    }
}
