/*
 * Declares how add-in settings and models are persisted against a workbook: favorites, filters,
 * widget and table configs, dynamic ranges, report, budget and publish metadata, and many
 * per-workbook switches. Every member except StorageContainerName, ClearCache and one
 * IsShowEmptyCellsErrors overload takes its target as an untyped object, named container or wb, so
 * nothing checks at compile time which object is passed. Most items come as Save/Load, Set/Get or
 * Is/Set pairs over that object.
 */
using System.Collections.Generic;
using System.Globalization;
using AddinInterfaces.Models;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.Filters;
using Talvezo.DotNet.Models.PublishItems;
using Talvezo.DotNet.Models.ReportBuilder;
using RibbonFilters = AddinInterfaces.Models.RibbonFilters;

namespace AddinInterfaces.Interfaces
{
    public interface IDataStorage
    {
        string StorageContainerName { get; }

        /// <summary>
        /// SaveFavorites returns a bool, as do SaveUnusedFunctionKeys, SaveDynamicRanges and
        /// AddDynamicRangesIfNotExists. The other save, set and update members return nothing.
        /// </summary>
        bool SaveFavorites(object container, FavoriteDrillDowns favoritesDrillDowns);
        FavoriteDrillDowns LoadFavorites(object container);

        /// <summary>
        /// RibbonFilters resolves through the using alias to AddinInterfaces.Models.RibbonFilters.
        /// </summary>
        void SaveRibbonFilters(object container, RibbonFilters ribbonFilters);

        /// <summary>
        /// The refresh time is a long that this member reads and AddLastRefresh writes.
        /// </summary>
        long GetLastRefresh(object container);

        void AddLastRefresh(object container, long timestamp);

        /// <summary>
        /// Widget filters are saved from a Widgets model but loaded as WidgetFiltersStorages, so
        /// the saved and loaded types differ.
        /// </summary>
        void SaveWidgetFilters(object container, Widgets widgets);
        WidgetFiltersStorages LoadWidgetsFilters(object container);
        RibbonFilters LoadRibbonFilters(object container);

        /// <summary>
        /// Global and table filters are saved as FilterValuesList but loaded as a single
        /// WidgetFiltersStorage. The table pair is declared load first, and its save names the
        /// parameter wb.
        /// </summary>
        void SaveGlobalFilters(object container, FilterValuesList globalFilters);
        WidgetFiltersStorage LoadTableFilters(object container);
        void SaveTableFilters(object wb, FilterValuesList tableFilters);
        WidgetFiltersStorage LoadGlobalFilters(object container);

        CalculateMode GetDataCalculateMode(object wb);
        InputObjects GetInputObjects(object wb);
        void SetInputObjects(object wb, InputObjects inputObjects);

        WidgetConfigs LoadWidgetConfigs(object wb);

        /// <summary>
        /// mergeWithExisting has no default, so every caller must pass it explicitly.
        /// </summary>
        void SaveWidgetConfigs(object wb, WidgetConfigs models, bool mergeWithExisting);

        List<string> LoadUnusedFunctionKeys(object wb);

        bool SaveUnusedFunctionKeys(object wb, IEnumerable<string> keys);

        void CreateStorage(object wb);

        /// <summary>
        /// ClearCache takes no workbook object, so its scope is not tied to a single container.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// These three return bool?, while the other Is members return plain bool, so callers of
        /// these three must handle null.
        /// </summary>
        bool? IsNewFunctionsMode(object wb);

        bool? IsRefreshConnections(object wb);

        bool? IsRefreshDataOnOpen(object wb);

        /// <summary>
        /// Table configs are addressed by a string key for get and delete, while add-or-update
        /// takes the whole TableConfigStorage.
        /// </summary>
        void AddOrUpdateConfigStorage(object wb, TableConfigStorage tableConfigStorage);

        TableConfigStorage GetTableConfig(object wb, string key);

        void DeleteTableConfigStorage(object wb, string key);

        bool IsReapplySheetFilters(object wb);

        bool IsNoDataOnSubmit(object wb);

        bool IsScanDuplicateRangesOnOpen(object wb);

        bool IsForecastModel(object wb);
        bool IsDrTablesRefreshDisabled(object wb);
        bool IsDateTagTableFilter(object wb);
        void SetStorageProps(object wb, object o);
        void SetLocalCulture(object wb, CultureInfo culture);
        void SetIsWorkbookPasswordSet(object wb, bool b);
        bool IsWorkbookPasswordSet(object wb);
        void SetRefreshTablesDisabled(object wb, bool mode);
        void SetRefreshDataOnOpen(object wb, bool mode);
        /// <summary>
        /// IsShowEmptyCellsErrors is the only setting that can also be read by file name instead of
        /// by workbook object.
        /// </summary>
        bool IsShowEmptyCellsErrors(string fileName);
        bool IsShowEmptyCellsErrors(object wb);

        void SetShowEmptyCellsErrors(object wb, bool mode);

        bool IsDisableSubmitWhenOthersAreWorking(object wb);

        /// <summary>
        /// The compress-images pair names its parameter container in both directions.
        /// </summary>
        bool IsPublishCompressImages(object container);

        void SetPublishCompressImages(object container, bool compressImages);
        bool IsShowErrorsPaneOnRefresh(object wb);
        
        /// <summary>
        /// The dynamic-range switches read with a wb parameter but write with a container
        /// parameter, and both are plain object.
        /// </summary>
        bool IsEnableDynamicRangeAutoUpdate(object wb);
        void SetEnableDynamicRangeAutoUpdate(object container, bool update);
        
        bool IsDynamicRangeForecastMode(object wb);
        void SetDynamicRangeForecastMode(object container, bool update);
        
        bool IsEnableDynamicRangeRefresh(object wb);
        void SetEnableDynamicRangeRefresh(object container, bool update);
        
        bool IsSyncObjectsOnCopiedSheet(object wb);
        void SetSyncObjectsOnCopiedSheet(object container, bool update);
        void SetShowErrorsPaneOnRefresh(object wb, bool show);

        /// <summary>
        /// Saving platform and reporting currency are stored as strings with matching set and get
        /// pairs.
        /// </summary>
        void SetSavingPlatform(object wb, string savingPlatform);
        string GetSavingPlatform(object wb);

        void SetReportingCurrency(object wb, string currencyCode);
        string GetReportingCurrency(object wb);
        
        /// <summary>
        /// Dynamic ranges are saved as a DynamicRangesStorage collection. Single entries are read
        /// and removed by int schemaId, while update and add-if-missing take a whole
        /// DynamicRangeStorage.
        /// </summary>
        bool SaveDynamicRanges(object container, DynamicRangesStorage storage);
        bool AddDynamicRangesIfNotExists(object container, DynamicRangeStorage storage);
        DatePickerSettings GetDatePickerSettings(object container);
        void SetDatePickerSettings(object container, DatePickerSettings settings);
        DynamicRangesStorage GetDynamicRanges(object wb);
        void RemoveDynamicRange(object container, int schemaId);
        void UpdateDynamicRange(object container, DynamicRangeStorage storage);
        DynamicRangeStorage GetDynamicRange(object container, int schemaId);

        bool IsSaveDataPayload(object wb);

        void SetSaveDataPayload(object wb, bool show);

        void SetIsHighlightDrObjects(object wb, bool highlight);
        bool IsHighlightDrObjects(object wb);
        /// <summary>
        /// Report and budget metadata have matching member sets over ReportsMetadata and
        /// ReportMetadata, with single items addressed by an int id.
        /// </summary>
        void SaveReportsMetadata(object container, ReportsMetadata reports);
        ReportsMetadata GetReportsMetadata(object container);
        void UpdateReportMetadata(object container, ReportMetadata report);
        void RemoveReportMetadata(object container, int id);
        ReportMetadata GetReportMetadata(object container, int id);

        void SaveBudgetsMetadata(object container, ReportsMetadata reports);
        ReportsMetadata GetBudgetsMetadata(object container);
        void UpdateBudgetMetadata(object container, ReportMetadata report);
        void RemoveBudgetMetadata(object container, int id);
        ReportMetadata GetBudgetMetadata(object container, int id);

        /// <summary>
        /// Publish-item metadata and format snapshots offer only update and get, with no remove.
        /// </summary>
        void UpdatePublishItemsMetadata(object container, PublishItemsMetadata metadata);
        PublishItemsMetadata GetPublishItemsMetadata(object container);

        void UpdatePublishFormatSnapshots(object container, PublishItemFormatSnapshots snapshots);
        PublishItemFormatSnapshots GetPublishFormatSnapshots(object container);
    }
}
