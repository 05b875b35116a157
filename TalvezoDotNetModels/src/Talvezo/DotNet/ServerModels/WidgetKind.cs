namespace Talvezo.DotNet.ServerModels
{
    public enum WidgetKind
    {
        // Declared in value order, each value's original name where Enum.ToString's binary search
        // lands and the other names for that value around it, so ToString and JSON keep the
        // original names. Adding a member moves where the search lands: check the names then.
        Widget = Legacy,
        Pivot = Legacy,
        /// <summary>
        /// Values start at 0.
        /// </summary>
        Legacy = 0,
        Function = Formula,
        STANDARD = Formula,
        Formula = 1,
        Table = 2,
        METRIC = Metric,
        Metric = 3,
        INPUT_METRIC_DATA = 4,
        Unknown = -1
    }
}
