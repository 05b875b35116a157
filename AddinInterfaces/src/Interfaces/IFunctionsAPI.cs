/*
 * Declares the server calls for functions and metrics: fetching their schemas, their data and
 * their drill-down results. Each async call returns a tuple of the payload and a
 * MultiParamResultHttp, so callers read the HTTP result alongside the data. The synchronous
 * members clear the cache, build the data endpoint for an id and emit a deleted-function error.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Performance;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Interfaces
{
    public interface IFunctionsAPI
    {
        /// <summary>
        /// There are two overloads. This one takes a typed FunctionDataRequest; the next takes the
        /// request as a string plus a logical-key-to-address map and a map of client keys to counts
        /// of values sent.
        /// </summary>
        Task<(WidgetProcessedData, MultiParamResultHttp)> GetFunctionData(ICallContext context, 
            Widget widget, FunctionDataRequest requestParams,
            bool returnRawString, AnalyticsData analytics);
        Task<(WidgetProcessedData, MultiParamResultHttp)> 
            GetFunctionData(
                ICallContext context,
                Widget widget,
                string requestParams,
                bool returnRawString,
                Dictionary<string, string> keyToAddress,
                AnalyticsData analytics,
                Dictionary<string, long> clientKeyToNumOfValuesSentMap);
        Task<(WidgetSchemas, MultiParamResultHttp)> GetFunctions(ICallContext context);
        /// <summary>
        /// Schemas are fetched either without ids or for an explicit list of ids, for functions and
        /// for metrics alike.
        /// </summary>
        Task<(WidgetSchemas, MultiParamResultHttp)> GetFunctions(ICallContext context, List<int> ids);
        Task<(WidgetSchemas, MultiParamResultHttp)> GetMetrics(ICallContext context);
        Task<(WidgetSchemas, MultiParamResultHttp)> GetMetrics(ICallContext context, List<int> ids);
        /// <param name="ids">An empty array will trigger a query to get all metrics</param>
        Task<(WidgetSchemas, MultiParamResultHttp)> GetMetricsQuietly(ICallContext context,
            List<int> ids = null);
        Task<(DrillDownModel, MultiParamResultHttp)> GetFunctionDrillDownData(ICallContext context, 
            Widget function, Val valuesColumn, List<FilterValues> filter, FilterValuesList globalFilters,
            List<DrillDownDimensions> drilldownFilter, AnalyticsData analytics);
        /// <summary>
        /// Has the same inputs as GetFunctionDrillDownData, under a separate pagination entry
        /// point.
        /// </summary>
        Task<(DrillDownModel, MultiParamResultHttp)> GetFunctionDrillDownDataWithPagination(ICallContext context, 
            Widget schema, Val valuesColumn, List<FilterValues> filter, FilterValuesList globalFilters,
            List<DrillDownDimensions> drilldownFilters, AnalyticsData analytics);
        /// <summary>
        /// Returns a list of drill-down models for a metric at the given level; operandSchemas is
        /// optional and defaults to null.
        /// </summary>
        Task<(List<DrillDownModel>, MultiParamResultHttp)> GetMetricDrillDownData(ICallContext context, 
            Widget metric, string level, FunctionDataQuery query, FilterValuesList globalFilters, AnalyticsData analytics,
            IReadOnlyCollection<WidgetSchema> operandSchemas = null);
        Task<(DrillDownReportData, MultiParamResultHttp)> GetMetricDrillDownReportData(ICallContext context, 
            Widget metric, string level, FunctionDataQuery query, FilterValuesList globalFilters, AnalyticsData analytics);
        /// <summary>
        /// Report-shaped drill-down is split into a metric version taking a level and query, and a
        /// function version taking filter lists.
        /// </summary>
        Task<(DrillDownReportData, MultiParamResultHttp)> GetFunctionDrillDownReportData(ICallContext context,
            Widget function, List<FilterValues> filter, FilterValuesList globalFilters,
            List<DrillDownDimensions> drilldownFilter, AnalyticsData analytics);
        void DeleteAllCache();
        string GetFunctionsDataEndpoint(ICallContext context, int id);
        /// <summary>
        /// httpResult is optional, so the error can be emitted with or without an HTTP result
        /// attached.
        /// </summary>
        void EmitDeletedFunctionError(ICallContext context, string idName, string errorCode,
            string schemaName, string cellAddress, MultiParamResultHttp httpResult = null);
    }
}
