/*
 * Maps creation flags to a WidgetKind and offers checks on that kind.
 */
namespace Talvezo.DotNet.ServerModels
{
    public static class WidgetKindExtensions
    {
        /// <summary>
        /// Checks run in a fixed order, metric, then table, then formula: (true, true, false) gives
        /// Table, and all false gives Legacy.
        /// </summary>
        public static WidgetKind FromFlags(bool newFormula, bool newTable, bool metric = false)
        {
            if (metric)
            {
                return WidgetKind.Metric;
            }

            if (newTable)
            {
                return WidgetKind.Table;
            }

            if (newFormula)
            {
                return WidgetKind.Formula;
            }

            return WidgetKind.Legacy;
        }

        /// <summary>
        /// Tests for Formula, despite the name IsFunction.
        /// </summary>
        public static bool IsFunction(this WidgetKind kind) => kind == WidgetKind.Formula;
        public static bool IsTable(this WidgetKind kind) => kind == WidgetKind.Table;
        public static bool IsMetric(this WidgetKind kind) => kind == WidgetKind.Metric;
    }
}
