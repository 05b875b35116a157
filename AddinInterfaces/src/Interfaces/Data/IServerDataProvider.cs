using AddinInterfaces.Models;
using AddinInterfaces.Models.Widgets;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Microsoft.Office.Interop.Excel;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.DynamicRanges;

namespace AddinInterfaces.Interfaces.Data
{
    /// <summary>
    /// Runs widget refreshes and add or update requests against the server.
    /// </summary>
    public interface IServerDataProvider
    {
        /// <summary>
        /// In case of refreshing widgets, retrieve widgets data after applying filter/user selection changes
        /// We are doing here the request for the server reports
        /// </summary>
        /// <returns></returns>
        Task<bool> RefreshData(ICallContext context, bool deleteAndRecalcData, bool refreshPivotsAndConnections, AnalyticsData analytics = null);

        /// <summary>
        /// Same as the overload above, limited to the given objects.
        /// </summary>
        Task<bool> RefreshData(ICallContext context, bool deleteAndRecalcData, Widgets objects, bool refreshPivotsAndConnections, AnalyticsData analytics = null);

        /// <summary>
        /// Called from the ui to add/update function/table to the file
        /// It will check if we have the scheme already then it will be update or just add it
        /// If there's unsaved function it will display message and won't follow the command
        /// </summary>
        /// <returns></returns>
        Task<Widget> AddOrUpdate(ICallContext context, int id, bool getData, bool ignoreEmptyOrError);

        /// <summary>
        /// Called when we have the schema + we want the data
        /// </summary>
        /// <returns>the widget we created</returns>
        Task<Widget> AddOrUpdate(ICallContext context, WidgetConfig config, WidgetSchema schema);

        /// <summary>
        /// Called from the ui when we only have the config (id, offset (address))
        /// </summary>
        /// <returns>the widget we created</returns>
        Task<Widget> AddOrUpdate(ICallContext context, WidgetConfig config);

        /// <summary>
        /// Useful when new action (dr function insert) on "new" sheet and we want to save it on server automatically
        /// Applies for function only
        /// </summary>
        /// <returns></returns>
        Task AutoAddAllFunctions(ICallContext context);

        /// <summary>
        /// LoadMetrics loads metrics for the given configs; LoadUnloadedMetrics loads only those
        /// not loaded yet.
        /// </summary>
        Task LoadMetrics(ICallContext context, WidgetConfigs allConfigs);
        Task LoadUnloadedMetrics(ICallContext context);
        Task<MetricInsertResult> AddOrUpdateMetric(ICallContext context, int metricId);

        /// <summary>
        /// Fetches data for the widgets together with the widgets they depend on.
        /// </summary>
        Task<bool> GetDataWithDependencies(ICallContext context, Widgets widgets);

        /// <summary>
        /// Partial data refresh for functions
        /// </summary>
        Task<bool> GetPartialData(ICallContext context, Widget widget, FunctionDataRequest requestParams, AnalyticsData analyticsData,
            IList<Range> cellsToRecalc = null);
    }

    /// <summary>
    /// Dynamic range schemas and values, with events raised when schemas are added, deleted or
    /// updated.
    /// </summary>
    public interface IServerDynamicRangesDataProvider
    {
        event DynamicRangeSchemaDelegate DynamicRangeAdded;
        event DynamicRangeSchemaDelegate DynamicRangeDeleted;
        event DynamicRangeSchemaUpdatedDelegate DynamicRangeUpdated;

        void Init();

        /// <summary>
        /// goToServer false limits the answer to what is held locally.
        /// </summary>
        Task<DynamicRangesSchemas> GetSchemas(ICallContext context, bool useCache = true, bool goToServer = true);



        Task<DynamicRangesSchemas> GetSchemas(ICallContext context, List<int> ids, bool useCache = true);

        /// <summary>
        /// In case of refreshing values, retrieve all values by the most recent dr function request
        /// or filter/user selection changes from the map
        /// </summary>
        /// <returns></returns>
        Task<bool> RefreshData(ICallContext context, AnalyticsData analytics = null);

        Task<bool> RefreshData(ICallContext context, DynamicRangesSchemas objects, AnalyticsData analytics = null);

        /// <summary>
        /// Applies zero suppression to the dynamic ranges.
        /// </summary>
        Task<bool> SuppressZeros(ICallContext context);

        /// <summary>
        /// Schemas held for one file, by context or by path.
        /// </summary>
        DynamicRangesSchemas For(ICallContext context);
        DynamicRangesSchemas For(string filePath);

        /// <summary>
        /// A single delete defaults to removing the schema on the server and its named ranges.
        /// </summary>
        Task<(bool, MultiParamResultHttp result)> Delete(ICallContext context, int schemaId, bool forceDelete = false, AnalyticsData analytics = null, bool deleteFromServer=true, bool deleteSchemaNamedRanges = true);

        /// <summary>
        /// DeleteAll defaults to neither, so it clears only the local state unless asked.
        /// </summary>
        Task<(bool, MultiParamResultHttp result)> DeleteAll(ICallContext context, bool forceDelete = false, AnalyticsData analytics = null, bool deleteFromServer = false, bool deleteSchemaNamedRanges = false);

        Task<(DynamicRangeSchema, MultiParamResultHttp result)> Add(ICallContext context,
            DynamicRangeSchema dynamicRangeSchema, AnalyticsData analytics = null);

        Task<(DynamicRangeSchema, MultiParamResultHttp result)> Rename(ICallContext context, DynamicRangeSchema schema,
            string newName, AnalyticsData analytics);

        /// <summary>
        /// isNewServerSchema marks a schema that the server does not yet hold.
        /// </summary>
        Task<(DynamicRangeSchema, MultiParamResultHttp result)> Update(ICallContext context,
            DynamicRangeSchema dynamicRangeSchema, AnalyticsData analytics, bool isNewServerSchema = false);

        Task<DynamicRangesSchemas> GetSchemasForRecovery(ICallContext context);

        /// <summary>
        /// Records whether a function cell is missing its value.
        /// </summary>
        void UpdateDrFunctionCellsData(string cell, bool isMissingValue);

        void MigratePreserveStaticValues(ICallContext context);
    }
}
