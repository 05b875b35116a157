/*
 * Declares the UI context shared across the add-in: the synchronization context, the resource
 * manager, the add-in and menu managers, and the app icon. Work runs between BeginOperation and
 * EndOperation, and IsRunningOperation tells whether one is active. The calls for the message
 * filter, ribbon invalidation, label text and DoEvents support that running operation.
 */
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    public interface IUIContext
    {
        SynchronizationContext SynchronizationContext { get; set; }
        IResourceManager ResourceManager { get; set; }
        IAddinManager AddinManager { get; set; }

        IMenuManager MenuManager { get; set; }

        void CancelTasks();

        /// <summary>
        /// Every parameter is optional: showDialog defaults to true, while the cancel button and
        /// screen updating default to false.
        /// </summary>
        Task BeginOperation(bool showDialog = true, bool showCancelDialogButton = false,
            CancellationTokenSource cancellationSource = null, string dialogText = null,
            bool enableScreenUpdating = false, ICallContext callContext = null);

        void EndOperation();
        void StartMessageFilter(CancellationTokenSource cancellationSource);

        void StopMessageFilter();

        void InvalidateRibbon();
        void SetLabelText(string str);
        void DoEvents();
        bool IsRunningOperation { get; }
        Icon AppIcon { get; set; }

        void SetEnded();

        /// <summary>
        /// Expects an id such as RibbonTabIds.TalveZoTabId.
        /// </summary>
        void ActivateTab(string tabId);
    }
}
