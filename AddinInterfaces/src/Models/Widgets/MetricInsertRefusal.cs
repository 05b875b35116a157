/*
 * Reasons inserting a metric is refused; None, value 0, is the default.
 */
namespace AddinInterfaces.Models.Widgets
{
    public enum MetricInsertRefusal
    {
        None,
        MetricsDisabled,
        CatalogUnavailable,
        NotFound,
        InvalidName,
        NameTaken,
        WriteRejected
    }
}
