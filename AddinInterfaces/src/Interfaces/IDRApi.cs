/*
 * Declares the asynchronous server API of the add-in: file downloads, uploads and exports,
 * document, widget, filter and drill-down queries, polling, analytics, cache clearing and catalog
 * lookups. Seventeen of the Task-returning calls return a tuple that pairs the payload with a
 * MultiParamResultHttp, and callers read both items. The later tag and catalog calls return the
 * payload alone. Every cache-clearing member and SendTrackAnalytics is synchronous and returns
 * void.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils;
using SyncInterfaces.Models;
using System.Threading;
using AddinInterfaces.Models.Filebox;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Lookups;
using AddinInterfaces.Models.Tables;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.Filters;

namespace AddinInterfaces.Interfaces;

public interface IDRApi
{
    ISyncConfigurationProvider ConfigurationProvider { get; set; }


    /// <summary>
    /// The three download calls share one shape: a target path, a numeric file id and a
    /// CancellationToken with no default, so every caller must pass a token.
    /// </summary>
    Task<(DownloadedFileData, MultiParamResultHttp)> GetDrillDownCsv(string targetFile, int fileId, CancellationToken cts);

    Task<(DownloadedFileData, MultiParamResultHttp)> GetReportExcel(string targetFile, int fileId, CancellationToken cts);

    Task<(DownloadedFileData, MultiParamResultHttp)> GetBudgetExcel(string targetFile, int fileId, CancellationToken cts);

    /// <summary>
    /// The argument order differs from the calls above, with the version id before the target path.
    /// valuesOnly defaults to false.
    /// </summary>
    Task<(DownloadedFileData, MultiParamResultHttp)> GetVersion(int versionId, string targetFile, CancellationToken cts,
        bool valuesOnly = false);

    /// <summary>
    /// Only context, localPath, documentId and documentVersionGuid are required. The rest default
    /// to null, false or default, so currentVersionId stays null when it is omitted.
    /// </summary>
    Task<(CreateDocumentResponse, MultiParamResultHttp)> UploadFile(
        ICallContext context,
        string localPath,
        int documentId,
        string documentVersionGuid,
        TagsValues tags = null,
        bool showInDashboard = false,
        int? currentVersionId = null,
        string password = null,
        string scenario = null,
        AnalyticsData analytics = null,
        CancellationToken cts = default);

    /// <summary>
    /// Takes both a source localPath and an outPath, and returns DownloadedFileData as the first
    /// tuple item.
    /// </summary>
    Task<(DownloadedFileData, MultiParamResultHttp)> ExportAsValues(
        ICallContext context,
        string localPath,
        string outPath,
        string password = null,
        AnalyticsData analytics = null,
        CancellationToken cts = default);

    /// <summary>
    /// Unlike UploadFile, this takes no ICallContext. tagsConfig, tags, showInDashboard and the
    /// nullable parent are required positional arguments.
    /// </summary>
    Task<(CreateDocumentResponse, MultiParamResultHttp)> CreateFileBox(
        string localPath,
        string documentVersionGuid,
        string documentName,
        List<TagConf> tagsConfig,
        TagsValues tags,
        bool showInDashboard,
        int? parent,
        string password = null,
        string scenario = null,
        string useType = null,
        IReadOnlyList<string> kinds = null,
        AnalyticsData analytics = null,
        CancellationToken cts = default);

    /// <summary>
    /// Identifies the document by file name, file guid and version guid together with a
    /// SyncFileConfig, and accepts no CancellationToken.
    /// </summary>
    Task<(CreateDocumentResponse, MultiParamResultHttp)> GetDocumentData(
        ICallContext context,
        string fileNameOnly,
        string fileGuid,
        string versionGuid,
        SyncFileConfig syncFileConfig,
        AnalyticsData analyticsData = null);

    /// <summary>
    /// The same DocumentPassword type is passed in and comes back as the first tuple item.
    /// </summary>
    Task<(DocumentPassword, MultiParamResultHttp)> SetDocumentPassword(
        ICallContext context,
        DocumentPassword response,
        AnalyticsData analytics);

    Task<(WidgetSchema, MultiParamResultHttp)> GetWidgetSchema(ICallContext context, int id, string widgetKey, WidgetKind kind);

    Task<(WidgetSchema, MultiParamResultHttp)> CloneTableWidget(ICallContext context, int widgetId, string widgetKey, string suffix);

    /// <summary>
    /// useCache has no default, so every caller must pass the cache flag explicitly.
    /// </summary>
    Task<(FilterValues, MultiParamResultHttp)>
        GetWidgetFilterValues(ICallContext context, Widget widget, FilterBase filter, FilterValuesList globalFilters, bool useCache);

    /// <summary>
    /// Takes per-widget filter values and global filters, plus drill-down dimensions and analytics,
    /// and none of them is optional.
    /// </summary>
    Task<(DrillDownModel, MultiParamResultHttp)> GetWidgetDrillDownData(
        ICallContext context, int id,
        int templateId, Val valuesColumn, List<FilterValues> filter, FilterValuesList globalFilters,
        DrillDownDimensions drilldownFilter, AnalyticsData analytics);

    /// <summary>
    /// Takes three id lists, for reports, functions and versions, in that order.
    /// </summary>
    Task<(PollingResponseAddin, MultiParamResultHttp)> AddinPolling(List<int> reportIds, List<int> functionIds, List<int> versionIds, CancellationToken cts);

    /// <summary>
    /// The payload here is a plain string.
    /// </summary>
    Task<(string, MultiParamResultHttp)> AddinHeartbeat(List<int> versionIds, CancellationToken cts);

    /// <summary>
    /// timeTagValue is a nullable long, so the call can be made without a time tag. analytics is
    /// optional.
    /// </summary>
    Task<(DocumentLite, MultiParamResultHttp)> GetLatestVersionForDocument(ICallContext context, int documentId, long? timeTagValue, string cycle,
        AnalyticsData analytics = null);

    /// <summary>
    /// Returns void rather than a Task, so callers cannot await completion.
    /// </summary>
    void SendTrackAnalytics(AnalyticsData analytics, CancellationToken cts);

    string AnalyticsSessionId { get; }

    void DeleteAllCache();

    void ClearWidgetSchemaCache(int id);

    void DeleteFilterMemoryCache(FilterBase filter);

    void DeleteAllFilterMemoryCache();

    /// <summary>
    /// context defaults to null here, and the result still uses the tuple shape.
    /// </summary>
    Task<(LookupFilesModel, MultiParamResultHttp)> GetDocumentV2Task(ICallContext context = null);

    /// <summary>
    /// From this call on, results come without a MultiParamResultHttp. context is optional on the
    /// calls that send no request object and required on those that do.
    /// </summary>
    Task<CycleValues> GetScenarioCycleTags(ICallContext context, CycleTagRequest request);

    Task<TagConfs> GetDocumentVersionTags(ICallContext context = null);

    Task<DocumentMiniList> GetFileboxTree(ICallContext context = null);

    Task<ExTableCatalog> GetAvailableTables(ICallContext context = null);

    Task<TemplateCatalog> GetTemplates(ICallContext context = null);

    Task<ExTableCatalogItem> CreateExTable(ICallContext context, ExTableCreateRequest request);

    Task<List<AvailableFilter>> GetAvailableFilters(ICallContext context = null);
    Task<HiddenDashboard> GetHiddenDashboard(ICallContext context = null);

    Task<GlobalFilterCreateResult> CreateGlobalFilter(ICallContext context, int dashboardId, GlobalFilterCreateRequest request);

    Task<ServerVersionModel> GetServerVersion(ICallContext context = null);
}
