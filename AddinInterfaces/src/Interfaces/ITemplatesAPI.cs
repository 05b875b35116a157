/*
 * Declares server access to template tables. The async calls return schemas for all ids, for
 * selected ids or for one id, plus drill-down data and a scan execution graph, each paired with a
 * MultiParamResultHttp. The synchronous FromCache getters and DeleteCache work on a cache instead
 * of calling the server.
 */
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    public interface ITemplatesAPI
    {
        Task<(TemplateTables Schemas, MultiParamResultHttp result)> GetSchemas(ICallContext context);

        Task<(TemplateTables Schemas, MultiParamResultHttp result)> GetSchemas(ICallContext context, List<int> ids);

        Task<(TemplateTable schema, MultiParamResultHttp result)> GetSchemaById(ICallContext context, int id);

        /// <summary>
        /// The filtering comes in three layers: per-column FilterValues, a global FilterValuesList
        /// and a list of drill-down dimensions, all applied to the chosen values column.
        /// </summary>
        Task<(DrillDownModel, MultiParamResultHttp result)> GetTemplateDrillDownData(ICallContext context,
            int templateId, Val valuesColumn,
            List<FilterValues> filter, FilterValuesList globalFilters,
            List<DrillDownDimensions> drilldownFilter, AnalyticsData analytics);

        Task<TableScanExecutionGraph> GetScanExecutionGraph(ICallContext context, int templateId);

        TemplateTables GetSchemasFromCache();
        TemplateTable GetSchemaFromCache(int id);
        void DeleteCache();
    }
}
