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
        Metric
    }
}
