/*
 * Defines the widget event contract in two halves. The publisher raises edit, add, delete, draw
 * and data-refresh events for functions and tables, each as a before/after pair where one exists,
 * and EnableWidgetEvents is a settable switch on it. The subscriber side exposes seven events for
 * handlers to attach to: the two delete events, edit, add, the two function refresh events and the
 * after-tables refresh. The error delegates identify a file by its path string.
 */
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Carries one file's data errors so they can be added or removed.
    /// </summary>
    public delegate void NotifyAddRemoveDataErrors(string file, Models.Errors.DataErrors dataErrors);

    /// <summary>
    /// Carries only the file, for clearing all of its errors at once.
    /// </summary>
    public delegate void NotifyClearAllErrors(string file);

    public interface IWidgetEventsPublisher
    {
        bool EnableWidgetEvents { get; set; }
        void RaiseWidgetEdited(ICallContext context, Widget widget);
        void RaiseWidgetAdded(ICallContext context, Widget widget);
        void RaiseWidgetBeforeDelete(ICallContext context, Widget widget);
        void RaiseWidgetAfterDelete(ICallContext context, Widget widget);
        void RaiseBeforeWidgetDraw(ICallContext context, Widget widget);
        void RaiseAfterWidgetDraw(ICallContext context, Widget widget);
        /// <summary>
        /// The refresh events take a Widgets collection rather than one widget, so a batch refresh
        /// is marked before and after as a whole.
        /// </summary>
        void RaiseBeforeFunctionsDataRefresh(ICallContext context, Widgets functions);
        void RaiseAfterFunctionsDataRefresh(ICallContext context, Widgets functions);
        void RaiseBeforeTablesDataRefresh(ICallContext context, Widgets tables);
        void RaiseAfterTablesDataRefresh(ICallContext context, Widgets tables);
    }

    public interface IWidgetEventsSubscriber
    {
        event WidgetChangedDelegate BeforeWidgetDelete;
        event WidgetChangedDelegate AfterWidgetDelete;
        event WidgetChangedDelegate WidgetEdited;
        event WidgetChangedDelegate WidgetAdded;
        event WidgetsRefreshDelegate BeforeFunctionsReportsDataRefresh;
        event WidgetsRefreshDelegate AfterFunctionsReportsDataRefresh;
        event WidgetsRefreshDelegate AfterTablesDataRefresh;
    }
}
