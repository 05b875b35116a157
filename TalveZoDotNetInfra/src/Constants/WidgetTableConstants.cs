/*
 * Collects the name prefixes used for widget-table named ranges and lists, along with regular
 * expressions that recognise those names and capture their numeric ids. Each pattern joins ^, a
 * prefix constant and a regex fragment, and the field patterns have a ready Regex instance beside
 * them.
 */
using System.Text.RegularExpressions;

namespace Talvezo.DotNet.Infra.Constants
{
    public class WidgetTableConstants
    {
        //BED-37330-Deprecate-widget-table-start
        public static readonly string NAMED_RANGE_TEMPLATE = "dr_query_";
        public static readonly string END_NAMED_RANGE_TEMPLATE = "dr_end_query_";
        public static readonly string DR_LIST_PREFIX = "dr_tbl_";
        //BED-37330-Deprecate-widget-table-end
        public static readonly string NEW_CONTROL_TABLE_NAMED_RANGE_TEMPLATE = "dr_control_table_";
        public static readonly string NAMED_RANGE_TABLE_TEMPLATE = "dr_table_query_";
        public static readonly string END_NAMED_RANGE_TABLE_TEMPLATE = "dr_table_end_query_";
        public static readonly string DR_CLONED_LIST_PREFIX = "copied_tbl_";
        /// <summary>
        /// Pivot and column prefixes also begin with dr_tbl_, but this pattern needs a digit right
        /// after that prefix, so such names never match it.
        /// </summary>
        public static readonly string DR_LIST_REGEX = "^" + DR_LIST_PREFIX + @"(\d+)_0"; // dr_tbl_2464850_00
        /// <summary>
        /// Needs at least one more digit after _0, so every name this matches also matches the
        /// pattern above.
        /// </summary>
        public static readonly string DR_CLONED_LIST_REGEX = "^" + DR_LIST_PREFIX + @"(\d+)_0\d+"; //dr_tbl_2778913_00
        public static readonly string FIELD_PIVOT_PREFIX = "dr_tbl_pvt_";
        public static readonly string FIELD_COL_PREFIX = "dr_tbl_col_";
        /// <summary>
        /// Captures two digit groups, for example dr_tbl_pvt_5_7 yields 5 and 7.
        /// </summary>
        public static readonly string FIELD_PIVOT_REG_EX = "^" + FIELD_PIVOT_PREFIX + @"(\d+)_(\d+)";
        public static Regex FIELD_PIVOT_REG_EX_COMP = new Regex(FIELD_PIVOT_REG_EX);
        public static readonly string FIELD_COL_REG_EX = "^" + FIELD_COL_PREFIX + @"(\d+)_(\d+)";
        public static Regex FIELD_COL_REG_EX_COMP = new Regex(FIELD_COL_REG_EX);
        /// <summary>
        /// Adds an underscore and exactly 40 further characters as a third group; the doubled ^
        /// still matches at position 0.
        /// </summary>
        public static readonly string FIELD_PIVOT_ID_NON_DATE_REG_EX = "^" + FIELD_PIVOT_REG_EX + @"_(.{40})";
        public static Regex FIELD_PIVOT_ID_NON_DATE_REG_EX_COMP = new Regex(FIELD_PIVOT_ID_NON_DATE_REG_EX);
        /// <summary>
        /// The third group is a lone 0 or five digits, so dr_tbl_pvt_12_3_45000 yields 12, 3 and
        /// 45000.
        /// </summary>
        public static readonly string FIELD_PIVOT_ID_DATE_REG_EX = "^" + FIELD_PIVOT_REG_EX + @"_(0|\d{5})";
        public static Regex FIELD_PIVOT_ID_DATE_REG_EX_COMP = new Regex(FIELD_PIVOT_ID_DATE_REG_EX);
    }
}
