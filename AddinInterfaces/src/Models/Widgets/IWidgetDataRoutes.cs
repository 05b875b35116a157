/*
 * Declares building data, drill-down and export URLs from a widget id and cache key, and naming a
 * resolver for a response.
 */
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Models.Widgets
{
    public interface IWidgetDataRoutes
    {
        string DataUrl(int widgetId, string cacheKey);

        string DrillDownUrl(int widgetId, string cacheKey);

        string DrillDownExportUrl(int widgetId, string cacheKey);

        string ResolverNameFor(MultiParamResultHttp response);
    }
}
