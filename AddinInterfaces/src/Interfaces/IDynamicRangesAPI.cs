using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Contract for dynamic range schemas and their data; calls return the result paired with the
    /// HTTP outcome so callers can report failures.
    /// </summary>
    public interface IDynamicRangesAPI
    {
        Task<(DynamicRangesSchemas, MultiParamResultHttp)> GetSchemas(ICallContext context);
        /// <summary>
        /// Loads only the schemas whose ids are given.
        /// </summary>
        Task<(DynamicRangesSchemas, MultiParamResultHttp)> GetSchemas(ICallContext context, List<int> ids, AnalyticsData analytics);
        Task<(DynamicRangesSchemas, MultiParamResultHttp)> CloneSchemas(ICallContext context, List<int> ids, AnalyticsData analytics);
        /// <summary>
        /// Global and widget filters are passed separately so both filter levels reach the data
        /// request.
        /// </summary>
        Task<(DynamicRangeData, MultiParamResultHttp)> GetData(ICallContext context, DynamicRangeSchema dynamicRangeSchema, FilterValuesList globalFilters, FilterValuesList widgetFilters, AnalyticsData analytics);

        Task<(DynamicRangesData, MultiParamResultHttp)> GetData(ICallContext context, List<int> ids, FilterValuesList globalFilters, FilterValuesList widgetFilters, AnalyticsData analytics);

        /* Returns true if the schema is deleted, otherwise the http result fields will contain more details */
        Task<(bool, MultiParamResultHttp)> Delete(ICallContext context, DynamicRangeSchema schema, AnalyticsData analytics);

        /* Returns the newly created schema. If it fails, the schema will be null and the http result fields will contain more details */
        Task<(DynamicRangeSchema, MultiParamResultHttp)> Create(ICallContext context, CreateDynamicRangeSchema dynamicRange, AnalyticsData analytics);

        /* Returns the renamed schema. If it fails, the schema will be null and the http result fields will contain more details */
        Task<(DynamicRangeSchema, MultiParamResultHttp)> Rename(ICallContext context, DynamicRangeSchema schema, string newName, AnalyticsData analytics);
        /// <summary>
        /// Reads the schemas held locally without a request.
        /// </summary>
        DynamicRangesSchemas GetSchemasFromCache();
        void DeleteCache();
        /// <summary>
        /// Clears cached entries only for the given ids.
        /// </summary>
        void DeleteCache(IEnumerable<int> ids);
    }
}
