using AddinInterfaces.Models;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Widgets;
using SyncInterfaces.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using Talvezo.DotNet.ServerModels;
using AddinInterfaces.Models.Filters;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Per-file server data, session state and refresh control for widgets. Files are keyed by
    /// path, so renames and save-as must move the data along.
    /// </summary>
    public interface IWidgetDataProvider
    {
        /// <summary>
        /// Creates the data for the active file if it is not held yet.
        /// </summary>
        ManagedFileServerData GetOrCreateActiveFileServerData();

        ManagedFileServerData GetOrCreateServerData(string file);

        string ActiveFile { get; }

        /// <summary>
        /// Unlike GetOrCreateServerData, it does not create missing data.
        /// </summary>
        ManagedFileServerData TryGetServerData(string file);
        /// <summary>
        /// Moves the server data from the old file name to the new one.
        /// </summary>
        ManagedFileServerData RenameServerData(string oldFileName, string newFileName);

        void DeleteServerData(string fileName);

        /// <summary>
        /// When recalculate is true, cells are recalculated after the clear.
        /// </summary>
        Task ClearAllCacheAndData(ICallContext context, bool recalculate);

        bool IsLoggedIn();

        /// <summary>
        /// deleteSessionFile also removes the stored session, not only the in-memory login.
        /// </summary>
        void DoLogout(bool deleteSessionFile);

        bool IsVersioned(string fileName);

        /// <summary>
        /// True only for versioned files that are also location based.
        /// </summary>
        bool IsVersionedAndLocationBased(string fileName);

        IFilterStorage GlobalFilterStorage { get; }

        IUIContext UiContext { get; }
        object Application { get; }
        Workbook ActiveWorkBook { get; }
        Worksheet ActiveWorksheet { get; }
        Range ActiveCell { get; }
        FileWidgets Widgets { get; }
        IAppContext AppContext { get; }

        /// <summary>
        /// Must run before the workbook, sheet and cell properties are read.
        /// </summary>
        void InitProperties(IRunningAppContextArgs args);

        /// <summary>
        /// When we open a new file (onConnection) we will fetch the file data from server
        /// and save it in localFileServerDataOfActiveSession
        /// when the user will do excel save-as, we need to move the data to new file
        /// and delete it from old file.
        /// We will do it only if both are local
        /// </summary>
        /// <param name="filePath"></param>
        void RemoveExcelData(string filePath);

        /// <summary>
        /// Removes the data of every file, not only one path.
        /// </summary>
        void RemoveAllExcelData();

        /// <summary>
        /// Changes in filters affects tables data, so we need to load it again from server
        /// if we change something in widget filters, we need to recalculate only the relevant function (also in draw)
        /// It it's a local change and not live, we will reslect the filter that are already there
        /// Will be saved only if widget filters are edited
        /// </summary>
        void SaveFileWidgetFilters(ICallContext context);

        /// <summary>
        /// Whether the file is in auto-calculate mode for this call context.
        /// </summary>
        bool IsAutoCalculateMode(ICallContext context);

        /// <summary>
        /// Load the widget data from server (only for versioned files)
        /// </summary>
        /// <returns></returns>
        Task<bool> HandleDocumentOpen(ICallContext context, AnalyticsData analytics);

        /// <summary>
        /// Optional analytics default to null in all the handlers and refresh calls.
        /// </summary>
        Task<bool> HandleSheetActivated(ICallContext context, string sheetName, AnalyticsData analytics = null);

        Task<bool> HandleSheetDeletion(ICallContext context, string sheetName, AnalyticsData analytics = null);

        /// <summary>
        /// Schemas only, unlike RefreshSchemasAndData.
        /// </summary>
        Task<bool> RefreshSchemas(ICallContext context, AnalyticsData analytics = null);
        Task<bool> RefreshSchemasAndData(ICallContext context, AnalyticsData analytics = null);
        Task<bool> RefreshTablesAndFunctions(ICallContext context, AnalyticsData analytics = null);

        /// <summary>
        /// Refreshes one object of any supported kind.
        /// </summary>
        Task<bool> RefreshObject(ICallContext context, object o, AnalyticsData analytics = null);

        /// <summary>
        /// Reload the schema fron server (in case of refresh request after autolod or manually from ribbon)
        /// this will move the schema and data to the cache
        /// </summary>
        /// <param name="widget"></param>
        /// <param name="kind">for functions shape nulls</param>
        Task<WidgetSchema> TryReloadSchema(ICallContext context, WidgetBaseInfo widget, WidgetKind kind);

        /// <summary>
        /// Loads the file's widgets from the server and reports the result.
        /// </summary>
        Task<LoadFileResult> LoadFileDataFromServer(ICallContext context, AnalyticsData analytics);

        /// <summary>
        /// Getting the widget data from server or from cache
        /// if the sheet is new or the widget is new or the schema is new will go to server
        /// </summary>
        /// <returns></returns>
        Task<WidgetProcessedData> GetWidgetData(ICallContext cts, Widget widget, Widgets moreWidgets = null);
        /// <summary>
        /// The scope narrows which functions are fetched.
        /// </summary>
        Task<WidgetProcessedData> GetWidgetData(ICallContext cts, Widget widget, FunctionFetchScope scope, Widgets moreWidgets = null);

        /// <summary>
        /// The case of new column/row in a table, we need to get the new data from server by partial request
        /// And resave it into the WidgetDataStorage
        /// </summary>
        /// <returns></returns>
        Task<bool> GetFunctionPartialData(ICallContext context, Widget widget, FunctionDataQueries queries, AnalyticsData analyticsData,
            IList<Range> cellsToRecalc = null);

        /// <summary>
        /// Full refresh flag, kept per call context and set by SetFullRefreshNeeded.
        /// </summary>
        bool IsFullRefreshNeeded(ICallContext context);


        void SetFullRefreshNeeded(ICallContext context, bool state);

        bool DoesFileNeedRefresh(ICallContext c);

        /// <summary>
        /// Reason text for DoesFileNeedRefresh.
        /// </summary>
        string GetFileRefreshReason(ICallContext c);

        /// <summary>
        /// Records now as the time of the last refresh.
        /// </summary>
        void AddLastRefreshNow(ICallContext c);

        /// <summary>
        /// BeginRefresh and FinalizeRefresh wrap one refresh; finalize even when the refresh fails.
        /// </summary>
        void BeginRefresh(ICallContext context);
        void FinalizeRefresh(ICallContext context);
        bool IsNewFunctionsMode(ICallContext context);

        /// <summary>
        /// Loading flag per file, settable by context or by path.
        /// </summary>
        bool IsFileLoading(ICallContext context);

        void SetFileLoading(ICallContext context, bool state);
        void SetFileLoading(string filePath, bool state);
        SyncInterfaces.Models.ConfigSettings ConfigSettings { get; }

        /// <summary>
        /// Global filters merged for one source template of the file, with extra widgets when
        /// given.
        /// </summary>
        FilterValuesList GetMergedGlobalFilters(string file, int sourceTemplateId, Widgets moreWidgets = null);
        bool IsElectronOpenedNow { get; }

        /// <summary>
        /// Stops the message filter, then runs deferred work, optionally refreshing pivots and
        /// connections.
        /// </summary>
        void StopAndProcessAfterMessageFilter(ICallContext context, bool refreshPivotsAndConnections);

        string ElectronRuntimeWindowText { get; }
        string ElectronEditWindowText { get; }

        IFilterStorage TableFilterStorage { get; set; }
        ITablesAPI TablesAPI { get; set; }
        IFunctionsAPI FunctionsAPI { get; set; }


        /// <summary>
        /// Tries to add a widget that the file refers to but does not hold.
        /// </summary>
        Task<Widget> TryAddMissingObject(ICallContext context, WidgetMissingItem item);
    }
}
