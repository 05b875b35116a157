/*
 * Declares the ribbon callbacks. Each receives an IRibbonControl and maps it to a label, tooltip,
 * state, image or action. TryGetHandler and GetAllHandlers expose the menu handlers that stand
 * behind commands.
 */
using Microsoft.Office.Core;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Handles the user interaction with the ribbon.
    /// </summary>
    public interface IMenuManager
    {
        Task OnRibbonClick(IRibbonControl control);

        string OnRibbonGetLabel(IRibbonControl control);

        string OnRibbonGetTooltip(IRibbonControl control);

        bool OnRibbonEnabled(IRibbonControl control);

        bool OnRibbonVisible(IRibbonControl control);

        bool OnRibbonCheckBoxGetPressed(IRibbonControl control);

        Task OnCheckBoxDo(IRibbonControl control, bool val);

        Bitmap OnRibbonGetImage(IRibbonControl control);

        IMenuHandler TryGetHandler(string command);

        IEnumerable<IMenuHandler> GetAllHandlers();

        /// <summary>
        /// A call context can be obtained either from a ribbon control or from a document object.
        /// </summary>
        ICallContext CurrentCallingContext(IRibbonControl control);

        ICallContext CallingContextFromDocument(object document);
        void End();
    }
}
