using AddinInterfaces.Models.Widgets;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// Result of building drill-down widgets from selected cells: valid widgets, missing function
    /// names, and unloaded metric-call diagnostics.
    /// </summary>
    public class DrillWidgetsInfo
    {
        /// <summary>
        /// Starts empty so callers can add without a null check.
        /// </summary>
        public List<WidgetWrap> WidgetsWrap { get; set; } = new List<WidgetWrap>();

        /// <summary>
        /// Function names of cells whose widget could not be resolved. Unique, case-insensitive.
        /// </summary>
        public HashSet<string> MissingFunctionNames { get; set; } = new HashSet<string>(System.StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Metric calls whose name could not be resolved to a widget.
        /// </summary>
        public List<UnloadedMetricCall> UnloadedMetricCalls { get; } = new List<UnloadedMetricCall>();
    }

    /// <summary>
    /// A metric call whose name could not be resolved, recorded by its sheet and address.
    /// </summary>
    public sealed class UnloadedMetricCall
    {
        /// <summary>
        /// Key joins the fields as "Sheet!Address|Name", for example "Sheet1!B2|Revenue"; equal
        /// fields give equal keys, which is what de-duplication relies on.
        /// </summary>
        public string Sheet { get; set; }
        public string Address { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Per-call identity for de-duplication, built from sheet, address and name.
        /// </summary>
        public string Key => $"{Sheet}!{Address}|{Name}";
    }
}
