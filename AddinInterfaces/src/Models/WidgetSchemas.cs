using System.Collections.Generic;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// A list of widget schemas, as the functions, tables and dashboards APIs return it and
    /// MetricCatalog.ParseSchemas fills it. Written from those callers.
    /// </summary>
    public class WidgetSchemas : List<WidgetSchema>
    {
    }
}
