namespace Talvezo.DotNet.ServerModels
{
    public enum WidgetKind
    {
        /// <summary>
        /// Values start at 0.
        /// </summary>
        Legacy,
        Formula,
        Table,
        Metric,
        INPUT_METRIC_DATA,
        Unknown = -1,

        // Names other model versions use for the same kinds.
        Widget = Legacy,
        Pivot = Legacy,
        Function = Formula,
        STANDARD = Formula,
        METRIC = Metric
    }
}
