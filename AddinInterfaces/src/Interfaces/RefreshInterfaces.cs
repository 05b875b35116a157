/*
 * Declares the delegate types for add-in notifications: login status, refresh requests with a flag
 * for UI-triggered ones, widget changes, batch refreshes, draws and info reads, sheet additions
 * and selection changes. Most of them take an ICallContext, and only NewSheetAdded returns a Task,
 * so its handlers can be awaited.
 */
using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Interfaces
{
    public delegate void LoginStatusChanged(bool isLogged);

    public delegate void RefreshDelegate(ICallContext context, bool uiTriggered);

    public delegate void WidgetChangedDelegate(ICallContext context, Widget widget);

    public delegate void WidgetsRefreshDelegate(ICallContext context, Widgets widgets);

    public delegate void WidgetInfoReadDelegate(WidgetExternalInfo o);

    public delegate void WidgetDrawDelegate(ICallContext context, Widget widget);

    public delegate Task NewSheetAdded(ICallContext context, string sheetName);

    public delegate void WorksheetSelectionChange(ICallContext context);
}
