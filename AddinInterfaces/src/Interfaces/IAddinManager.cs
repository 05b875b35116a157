/*
 * Central add-in service. It holds settable references to the API, UI context, app context, widget
 * data, tasks, filters and data-error services, alongside methods for UI app start and restart,
 * context lookup, task panes, polling, feature flags, login state and server version updates.
 * Every dependency property except PersonalConfigManager has a setter, so an implementation can be
 * wired or rewired after construction.
 */
using AddinInterfaces.Models;
using System;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    public interface IAddinManager
    {
        LatestRelease LatestRelease { get; set; }
        TableTemplatesStatuses TableTemplatesStatuses { get; set; }
        IDRApi API { get; set; }
        IUIContext UiContext { get; set; }
        /// <summary>
        /// Qualified to mean the SyncInterfaces IAppContext, which is distinct from
        /// AddinInterfaces.ExcelWrappers.IAppContext of the same name.
        /// </summary>
        SyncInterfaces.Interfaces.IAppContext AppContext { get; set; }
        IWidgetDataProvider WidgetDataProvider { get; set; }
        IAddinTasks AddinTasks { get; set; }
        IFilters Filters { get; set; }
        IDataErrorsAPI DataErrorsAPI { get; set; }
        IPersonalConfigManager PersonalConfigManager { get; }

        bool IsLatestVersion();
        bool RunUIApp(string exe);
        Task<bool> RestartUIApp(ICallContext context, bool clearCache);
        IRunningAppContextArgs CurrentContext();
        /// <summary>
        /// Context overloads take a document, a range-like object or three objects, each with a
        /// file path. The parameterless form takes no arguments.
        /// </summary>
        IRunningAppContextArgs CurrentContext(object document, string filePath);
        IRunningAppContextArgs CurrentContextFromRange(object obj, string filePath);
        IRunningAppContextArgs CurrentContext(object obj, object obj1, object obj2, string filePath);
        void OnClose();
        bool LockUI { get; set; }
        void StopAndProcessAfterMessageFilter(ICallContext context, bool refreshPivotsAndConnections);
        /// <summary>
        /// StartPolling and StopPolling are a pair.
        /// </summary>
        void StartPolling();
        void StopPolling();
        bool ResponseToAppEvents { get; set; }
        bool DisableVersionNotifications { get; set; }
        bool LoadLanguageResources();
        object GetOrCreateTaskPane(ICallContext context, string name, string title, object control);
        object ToggleShowHide(ICallContext context, string name);
        object ShowHideIfExist(ICallContext context, string name, bool show);
        void CloseForFile(string fileName);
        object GetTaskPane(ICallContext context, string name);
        object GetTaskPaneUserControl(ICallContext context, string name);
        bool HasFeatureFlag(string feature);
        string GetReportingCurrencyOrNull(ICallContext context);
        bool IsLoggedIn();
        Task UpdateServerVersion(ICallContext context);
    }
}
