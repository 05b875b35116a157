/*
 * Declares the raising side of the add-in's global events: login, file lifecycle (load, open,
 * save, submit, close), refresh, filter apply, drill-down, settings and sheet events. Most raise
 * methods take the call context of the workbook concerned. The login, Electron window state and
 * drill-down favorites methods carry only the data they report. EnableGlobalEvents is a settable
 * switch, and RaiseNewSheetEvent is the only member returning a Task, so callers can await it.
 */
using AddinInterfaces.Models;
using AddinInterfaces.Models.Refresh;
using SyncInterfaces.Models;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    public interface IGlobalEventsPublisher
    {
        bool EnableGlobalEvents { get; set; }

        void RaiseLoginStatusChanged(bool isLogged);
        void RaiseFileConnectionChanged(ICallContext context, bool isConnected);

        void RaiseAfterLoginStatusChanged(bool isLogged);
        /// <summary>
        /// Passes both the previous and the new window state, for example false then true when the
        /// window opens.
        /// </summary>
        void RaiseElectronGraphicWindowStateChanged(bool prevState, bool newState);
        /// <summary>
        /// Carries the tag configurations, the new tag values and the scenario cycle values at
        /// submit time.
        /// </summary>
        void RaiseFileBeforeSubmit(
            ICallContext context,
            TagConfs tagsConfs,
            TagsValues newTagValues,
            CycleValues scenarioCycleValues);
        void RaiseFileBeforeSave(ICallContext context);
        void RaiseFileAfterSave(ICallContext context);
        void RaiseFileAfterLoad(ICallContext context);
        void RaiseFileBeforeLoad(ICallContext context);
        /// <summary>
        /// Passes the previous file name, since the context then refers to the file under its new
        /// name.
        /// </summary>
        void RaiseFileSaveAs(ICallContext context, string prevFileName);

        void RaiseWorksheetSelectionChange(ICallContext context);

        /// <summary>
        /// All three refresh raises pass a uiTriggered flag along with the context.
        /// </summary>
        void RaiseAfterRefresh(ICallContext context, bool uiTriggered);
        void RaiseRefreshEnded(ICallContext context, bool uiTriggered);
        void RaiseBeforeRefresh(ICallContext context, bool uiTriggered);

        void RaiseBeforeFilterApply(ICallContext context);
        void RaiseAfterFilterApply(ICallContext context);
        void RaiseAfterUpload(ICallContext context);
        void RaiseFileAfterLoadDocument(ICallContext context, bool success);
        /// <summary>
        /// Keyed by document path rather than by call context.
        /// </summary>
        void RaiseAfterDrillDownFavoritesChanged(string documentPath, FavoriteDrillDowns favorites);
        void RaiseFileBeforeDrillDown(ICallContext context);
        void RaiseFileAfterDrillDown(ICallContext context);
        void RaiseFileAfterOpen(ICallContext context);

        void RaiseFileRefreshTrigger(ICallContext context, string name);

        void RaiseFileAfterPeriodChanged(ICallContext context);
        void RaiseFileShouldRefreshChanged(ICallContext context, ShouldRefreshChangedEventArgs refreshEventArgs);

        /// <summary>
        /// Used to handle scenario where the embedded ranges ribbon is created and new sheet event (making it visible)
        /// is fired before the ribbon exists to receive it
        /// </summary>
        Task RaiseNewSheetEvent(ICallContext context, string sheetName, bool isEmptySheet);

        void RaiseSettingsChanged(ICallContext context);
        void RaiseBeforeWorkbookClose(ICallContext context);
        void RaiseGetDocumentV2TaskEvent(ICallContext context);
    }
}
