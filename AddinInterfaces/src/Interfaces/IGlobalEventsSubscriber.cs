/*
 * Declares the events listeners attach to, matching the raise methods of the global events
 * publisher. It covers login, file lifecycle, refresh, filter apply, drill-down, settings and
 * sheet events. Some events use named delegate types; others use plain Action delegates with the
 * call context as the first argument.
 */
using System;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Refresh;
using SyncInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    public interface IGlobalEventsSubscriber
    {
        #region Login
        // The purpose of the login event is to quickly jump to cells or ranges upon login.
        event LoginStatusChanged LoginStatusChanged;
        // The purpose of the after login status changed is to run macros that depend on other services.
        event LoginStatusChanged AfterLoginStatusChanged;
        #endregion
        /// <summary>
        /// Window state changes arrive on their own event, separate from the login events.
        /// </summary>
        event ElectronGraphicWindowStateChanged ElectronGraphicWindowStateChanged;

        event FileSavedAs FileSavedAs;
        event WorksheetSelectionChange WorksheetSelectionChange;
        /// <summary>
        /// RefreshBefore, RefreshAfter and RefreshEnded share the RefreshDelegate type.
        /// </summary>
        event RefreshDelegate RefreshBefore;
        event RefreshDelegate RefreshAfter;
        event RefreshDelegate RefreshEnded;
        event FileBeforeSubmit FileBeforeSubmit;
        event FileAfterLoad FileAfterLoad;
        event FileBeforeLoad FileBeforeLoad;
        /// <summary>
        /// Named AfterFileConnectionChanged, while its delegate type is FileConnectionChanged.
        /// </summary>
        event FileConnectionChanged AfterFileConnectionChanged;
        event FileBeforeSave FileBeforeSave;
        event Action<ICallContext> FileAfterSave;
        event BeforeFilterApply BeforeFilterApply;
        event AfterFilterApply AfterFilterApply;
        event FileAfterUpload FileAfterUpload;
        event FileAfterLoadDocument FileAfterLoadDocument;
        /// <summary>
        /// NewSheetAdded and NewSheetWithDataAdded share the NewSheetAdded delegate type.
        /// </summary>
        event NewSheetAdded NewSheetAdded;
        event NewSheetAdded NewSheetWithDataAdded;
        /// <summary>
        /// Takes the document path and the favorites rather than a call context.
        /// </summary>
        event Action<string, FavoriteDrillDowns> FileAfterDrillDownFavoriteChanged;
        event FileBeforeDrillDown FileBeforeDrillDown;
        event FileAfterDrillDown FileAfterDrillDown;
        event FileAfterOpen FileAfterOpen;

        event FileRefreshTriggerChanged FileRefreshTriggerChanged;
        event Action<ICallContext> FileAfterPeriodChanged;
        event Action<ICallContext, ShouldRefreshChangedEventArgs> FileShouldRefreshChanged;

        event Action<ICallContext> SettingsChanged;
        event Action<ICallContext> BeforeWorkbookClose;
        event Action<ICallContext> OnGetDocumentV2Task;
    }
}
