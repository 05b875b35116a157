/*
 * Builds named-range names for analysis data under a shared "dr_analysis_" prefix, with separate
 * formats for horizontal value ranges, horizontal difference ranges and vertical ranges.
 */
namespace ExcelExtensions
{
    public static class Analysis
    {
        public static string _dr_analysis = "dr_analysis_";

        /// <summary>
        /// For columnId 3 the result begins "dr_analysis_3_horiz_vals_", followed by the postfix
        /// after SafeNameForNamedRange.
        /// </summary>
        public static string BuildHorizontalNamedRangeVals(int columnId, string postfix)
            => string.Format("{0}{1}_horiz_vals_{2}", _dr_analysis, columnId, postfix.SafeNameForNamedRange());
        public static string BuildHorizontalNamedRangeDiffs(int columnId, string postfix)
            => string.Format("{0}{1}_horiz_diff_{2}", _dr_analysis, columnId, postfix.SafeNameForNamedRange());
        public static string BuildVerticalNamedRange(int columnId, string postfix)
            => string.Format("{0}{1}_vert_{2}", _dr_analysis, columnId, postfix.SafeNameForNamedRange());
    }
}
