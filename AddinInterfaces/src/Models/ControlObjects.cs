/*
 * Bundles the services an add-in operation reaches through, each assigned separately by property,
 * together with session-expiry tracking. ReportAuthFailure and ReportAuthSuccess pass the
 * reporting session id and the configured session id to SessionExpiryGate. When the gate counts a
 * failure as expiry, the OnSessionExpired callback runs once. It does not run again until
 * ResetSessionExpiredFlag clears both the gate and the flag. The flag is an int changed through
 * Interlocked, so parallel callbacks cannot both raise the modal.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Interfaces.Repair;
using AddinInterfaces.Interfaces.NameRanges;
using AddinInterfaces.Interfaces.Reports;
using AddinInterfaces.Interfaces.Budgets;
using AddinInterfaces.Interfaces.Highlight;
using AddinInterfaces.Interfaces.PublishRange;
using AddinInterfaces.Interfaces.WorksheetManager;
using AddinInterfaces.Models.Metrics;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.ServerModels;
using System;
using System.Threading;
using AddinInterfaces.Interfaces.Data;

namespace AddinInterfaces.Models
{
    public class ControlObjects
    {
        public ICalculationModeSwitcher CalculationModeSwitcher { get; set; }
        public IAddinManager AddinManager { get; set; }
        public IDataStorage DataStorage { get; set; }
        public IDRApi API { get; set; }
        public IWidgetDataProvider WP { get; set; }
        public IGlobalEventsSubscriber GlobalEvents { get; set; }
        public IGlobalEventsPublisher GlobalEventsPublisher { get; set; }
        public IDrawManager Draw { get; set; }
        public IPerformanceSummaryManager PerformanceManager { get; set; }
        public IUIContext UI { get; set; }
        public ICachedSettingsManager CachedSettingsManager { get; set; }
        public ICustomFunctions Functions { get; set; }
        public IWidgetEventsPublisher WidgetEventsPublisher { get; set; }
        public IWidgetEventsSubscriber WidgetEvents { get; set; }
        public IDynamicRangeEventsPublisher DynamicRangeEventsPublisher { get; set; }
        public IDynamicRangeEventsSubscriber DynamicRangeEventsSubscriber { get; set; }
        public IDetachedObjectsEventsPublisher DetachedObjectsEventsPublisher { get; set; }
        public IDetachedObjectsEventsSubscriber DetachedObjectsEventsSubscriber { get; set; }
        public IAddinTasks AddinTasks { get; set; }
        public IServerDataProvider FunctionsData { get; set; }
        public IServerDataProvider TablesData { get; set; }
        public IServerDynamicRangesDataProvider DynamicRangesData { get; set; }
        public IReportsManager ReportsManager { get; set; }
        public IBudgetsManager BudgetsManager { get; set; }
        public IPublishRangeManager PublishObjectData { get; set; }
        public IExternalAppAPI ExternalAppAPI { get; set; }
        public IFilterEventsSubscriber FilterEvents { get; set; }
        public IFilterEventsPublisher FilterPublishEvents { get; set; }
        public IFilterStorage GlobalFilters { get; set; }
        public IFilterStorage TableFilters { get; set; }
        public ITemplatesAPI TemplatesAPI { get; set; }
        public IFilters Filters { get; set; }
        public IAlertsManager Alerts { get; set; }
        public IRollForwardManager RollForwardManager { get; set; }
        public IGraphicHighlight GraphicHighlight { get; set; }
        public IDataErrorsAPI DataErrorsAPI { get; set; }
        public Action<string> SetClipboardText { get; set; }
        public IMenuManager MenuManager { get; set; }
        public IAppContext AppContext { get; set; }
        public IPublishObjectsAPI PublishObjectsAPI { get; set; }
        public IGlobalFiltersAPI GlobalFiltersAPI { get; set; }
        public IFilesManager FilesManager { get; set; }
        public IDrillDownAPI DrillDownAPI { get; set; }
        public IFileCleaner FileCleaner { get; set; }
        public IDataErrorsTester DataErrorsTester { get; set; }
        public IFunctionsAPI FunctionsAPI { get; set; }
        public ITablesAPI TablesAPI { get; set; }
        public IDynamicRangesAPI DynamicRangesAPI { get; set; }
        public ICallerInfoProvider CallerInfoProvider { get; set; }
        public IResourceManager RM { get; set; }
        public INameRangesManager NameRangesManager { get; set; }
        public IDetachedObjectsManager DetachedObjectsManager { get; set; }
        public IWorksheetManager WorksheetManager { get; set; }
        public IHighlightObjectsManager HighlightObjectsManager { get; set; }
        public IDatePickerManager DatePickerManager { get; set; }
        public IProcessManager ProcessManager { get; set; }
        public Action OnSessionExpired { get; set; }
        public IAIQueryProcessor AIQueryProcessor { get; set; }
        /// <summary>
        /// Both maps are created with the object, so readers need no null check; the setters still
        /// allow replacing them.
        /// </summary>
        public UnreachedFilterMaps UnreachedFilters { get; set; } = new UnreachedFilterMaps();
        public WidgetlessMetricCells WidgetlessMetricCells { get; set; } = new WidgetlessMetricCells();

        /// <summary>
        /// Get-only, so the same gate instance serves the object for its whole life.
        /// </summary>
        public SessionExpiryGate SessionExpiryGate { get; } = new SessionExpiryGate();

        public WidgetRegistryGate WidgetRegistryGate { get; } = new WidgetRegistryGate();

        #region session
        /// <summary>
        /// 0 means the modal has not fired and 1 means it has; it is an int so Interlocked can swap
        /// it atomically.
        /// </summary>
        private int _sessionExpiredFlag;

        // True after the modal fired once; protects against multiple modals from parallel callbacks.
        public bool WasSessionExpired => Volatile.Read(ref _sessionExpiredFlag) == 1;

        /// <summary>
        /// After the modal has fired, later failures return early without reaching the gate. With
        /// no AppContext or settings, the configured session id passed on is null.
        /// </summary>
        public void ReportAuthFailure(string sessionId)
        {
            if (WasSessionExpired) return;
            if (SessionExpiryGate.RegisterFailure(sessionId, AppContext?.ConfigSettings?.SessionId))
            {
                RaiseSessionExpired();
            }
        }

        public void ReportAuthSuccess(string sessionId)
        {
            // Reports success with the same pair of ids that failures use, so the gate sees both
            // outcomes per session.
            SessionExpiryGate.RegisterSuccess(sessionId, AppContext?.ConfigSettings?.SessionId);
        }

        private void RaiseSessionExpired()
        {
            // Copies the delegate to a local so a concurrent reassignment cannot null it between
            // the check and the call. Without a handler the flag stays 0, so a later failure can
            // still raise the modal once one is set.
            var modal = OnSessionExpired;
            if (modal == null) return;
            // Only the caller that swaps 0 to 1 invokes the modal; concurrent callers see 1 and
            // skip it.
            if (Interlocked.CompareExchange(ref _sessionExpiredFlag, 1, 0) == 0)
            {
                modal();
            }
        }

        public void ResetSessionExpiredFlag()
        {
            // Clears both the gate and the flag so the next counted failure can raise the modal
            // again.
            SessionExpiryGate.Reset();
            Interlocked.Exchange(ref _sessionExpiredFlag, 0);
        }
        #endregion
    }
}
