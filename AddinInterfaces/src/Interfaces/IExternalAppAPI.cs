/*
 * Declares the calls the add-in makes to open windows in the separate Electron app and to collect
 * the user's answers from them. Almost every member takes a request model plus a CancellationToken
 * and returns a Task of a result model, so the caller awaits the window's outcome and can cancel
 * the wait. Many dialogs share the WidgetExternalInfo result type, so what its contents mean
 * depends on which call produced it. LogoutAndClose answers synchronously, GetDataExplorer and
 * OpenScanProgress return nothing to await, and GetElectronWidgetId takes a
 * CancellationTokenSource instead of a token.
 */
using AddinInterfaces.Models;
using AddinInterfaces.Models.Electron;
using AddinInterfaces.Models.Electron.EmbeddedRange;
using AddinInterfaces.Models.Electron.ForecastModule;
using AddinInterfaces.Models.Filebox;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Refresh;
using AddinInterfaces.Models.Reports;
using AddinInterfaces.Models.Widgets;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace AddinInterfaces.Interfaces
{
    public interface IExternalAppAPI
    {
        /// <summary>
        /// LogoutAndClose electron app
        /// </summary>
        /// <returns>Returns true if electron was opened</returns>
        bool LogoutAndClose();

        /// <summary>
        /// Filter information comes back as WidgetExternalInfo, the same type many other calls here
        /// return.
        /// </summary>
        Task<WidgetExternalInfo> GetFiltersExternalInfo(ElectronModel data, CancellationToken ct);

        /// <summary>
        /// Takes the same ElectronModel input as GetFiltersExternalInfo but answers with a
        /// UnifiedFiltersInfo.
        /// </summary>
        Task<UnifiedFiltersInfo> GetUnifiedFilters(ElectronModel data, CancellationToken ct);

        Task<UpdateFilterElectronResponse> GetSpecificFilters(ElectronModel data, CancellationToken ct);

        Task<PowerPointWidgetInfo> GetPowerPointWidgetInfo(PowerPointWidgetModel data, CancellationToken ct);

        /// <summary>
        /// Void and without a token, so the caller can neither await nor cancel the data explorer
        /// through this interface.
        /// </summary>
        void GetDataExplorer(ElectronModel data);

        Task<WidgetExternalInfo> GetDatePicker(DatePickerModel data, CancellationToken ct);

        Task<WidgetExternalInfo> GetSubmitScanConfirmation(SubmitScanConfirmationModel data, CancellationToken ct);

        Task<WidgetExternalInfo> OpenConfirmationDialog(ConfirmationDialogModel data, CancellationToken ct);

        Task<WidgetExternalInfo> OpenJsMigrationInvite(JsMigrationInviteModel data, CancellationToken ct);
        Task<WidgetExternalInfo> OpenAgentAnnouncement(AgentAnnouncementModel data, CancellationToken ct);

        /// <summary>
        /// Like GetDataExplorer, there is no Task and no token, so scan progress display cannot be
        /// awaited or cancelled from here.
        /// </summary>
        void OpenScanProgress(ScanProgressModel data);

        Task<WidgetExternalInfo> GetDataExplorerExcelTable(ElectronModel data, CancellationToken ct);

        Task<WidgetExternalInfo> GetDimensionsExternalInfo(FileInfoModel data, CancellationToken ct);

        /// <summary>
        /// CreateNewFilebox and CreateNewSyncFilebox have identical signatures; the sync case is a
        /// separate entry point, not a flag.
        /// </summary>
        Task<FileboxInfo> CreateNewFilebox(ElectronModel data, CancellationToken ct);
        Task<FileboxInfo> CreateNewSyncFilebox(ElectronModel data, CancellationToken ct);

        /// <summary>
        /// Single ID by enum text
        /// </summary>
        Task<WidgetExternalInfo> GetElectronWidgetId(CancellationTokenSource cts, Models.Widgets.Widgets widgetIds, bool isEdit);

        /// <summary>
        /// functionId is nullable, so the window can be opened without a function id, while usedIds
        /// is always passed as a list.
        /// </summary>
        Task<WidgetExternalInfo>
            GetElectronManageFunctions(List<int> usedIds, int? functionId, CancellationToken ct);

        Task<WidgetExternalInfo> GetElectronManageTables(ManageTablesModel model, CancellationToken ct);

        /// <summary>
        /// tableId and templateId may be null, and referenceDate defaults to null; because it
        /// follows the token, a caller supplying a date passes it after ct or by name.
        /// </summary>
        Task<WidgetExternalInfo> GetElectronManageDynamicRange(int? tableId, int? templateId, int numberOfColumns,
            string suggestedName, CancellationToken ct, long? referenceDate = null);
        /// <summary>
        /// Reports and budgets each have their own request model but share the ReportExternalInfo
        /// result type.
        /// </summary>
        Task<ReportExternalInfo> GetElectronReportData(ManageReportsModel data, CancellationToken ct);

        Task<ReportExternalInfo> GetElectronBudgetData(ManageBudgetsModel data, CancellationToken ct);

        Task<WidgetExternalInfo> CreateUserInvitation(ElectronModel data, CancellationToken ct);

        /// <summary>
        /// GetDataBuilder and OpenFormulaBuilder share the same BuilderModel-to-DataBuilder
        /// signature.
        /// </summary>
        Task<DataBuilder> GetDataBuilder(BuilderModel data, CancellationToken ct);

        Task<DataBuilder> OpenFormulaBuilder(BuilderModel data, CancellationToken ct);

        Task<WidgetExternalInfo> GetElectronNewVersion(ElectronModel data, CancellationToken ct);

        Task<RefreshExternalInfo> OpenRefreshWindow(ElectronModel data, CancellationToken ct);
        
        Task<WidgetExternalInfo> OpenSyncConnect(ElectronModel data, CancellationToken ct);
        
        Task<GiftInfo> OpenGiftModal(ElectronModel data, CancellationToken ct);

        Task<WidgetExternalInfo> OpenLookupsConnect(ElectronModel data, CancellationToken ct);

        Task<WidgetExternalInfo> OpenFunctionsManagement(ElectronModel data, CancellationToken ct);

        Task<CreatePublishItemElectronResultModel> OpenCreatePublishItem(ElectronModel data, CancellationToken ct);
        
        /// <summary>
        /// The embedded range windows each return their own result model, except the success
        /// screen, which returns the shared WidgetExternalInfo.
        /// </summary>
        Task<EmbeddedItemsManagementResultModel> OpenManageEmbeddedRanges(ElectronModel data, CancellationToken ct);
        
        Task<ReminderEmbeddedRangeResultModel> OpenEmbeddedRangesReminder(ElectronModel data, CancellationToken ct);

        Task<EmbeddedRangeWelcomeScreenResultModel> OpenEmbeddedRangeWelcomeScreen(ElectronModel data,
            CancellationToken ct);

        Task<EmbeddedRangeFailureResult> OpenEmbeddedRangeFailureScreen(ElectronModel data, CancellationToken ct);

        Task<WidgetExternalInfo> OpenEmbeddedRangeSuccessScreen(ElectronModel data, CancellationToken ct);
        
        /// <summary>
        /// The forecast module has its own request and result models instead of ElectronModel.
        /// </summary>
        Task<ForecastModuleElectronModelResult> OpenForecastModuleDesign(ForecastModuleElectronModel data,
            CancellationToken ct);
        
        /// <summary>
        /// FX conversion likewise has its own request model and FxConversionExternalInfo result.
        /// </summary>
        Task<FxConversionExternalInfo> OpenFxConversion(FxConversionModel data, CancellationToken ct);
    }
}
