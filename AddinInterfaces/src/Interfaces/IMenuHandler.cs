using AddinInterfaces.Models;
using System.Drawing;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Every menu item should have a handler.
    /// </summary>
    public interface IMenuHandler
    {
        /// <summary>
        /// Set by the menu manager after construction.
        /// </summary>
        IAddinManager AddinManager { get; set; }

        ControlObjects Ctrl { get; set; }

        IRangeUserSelection RangeUserSelection { get; set; }

        void Init();
        void End();

        /// <returns>true to continue executing the command</returns>
        bool BeforeDo(ICallContext context);

        /// <summary>
        /// Runs the command; called only when BeforeDo returns true.
        /// </summary>
        Task Do(ICallContext context);

        /// <summary>
        /// Defines what to do when the ribbon check box changed.
        /// </summary>
        /// <param name="val">value of the checkbox</param>
        Task OnCheckBoxDo(ICallContext context, bool val);

        /// <summary>
        /// Defines what value of the check box should be.
        /// </summary>
        bool GetCheckBoxPressed(ICallContext context);

        /// <summary>
        /// Called after the command has run.
        /// </summary>
        void AfterDo(ICallContext context);
        Bitmap GetBitmap(ICallContext context);
        string GetLabel(ICallContext context);
        string GetToolTip(ICallContext context);
        bool IsEnabled(ICallContext context);
        bool IsVisible(ICallContext context);
        /// <summary>
        /// Tells whether the item stays visible when the user is logged out.
        /// </summary>
        bool IsLoggedOutVisible(ICallContext context);
        /// <summary>
        /// Marks whether the UI should be locked while the command runs.
        /// </summary>
        bool LockUI { get; }
    }
}
