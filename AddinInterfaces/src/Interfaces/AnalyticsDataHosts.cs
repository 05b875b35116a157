using AddinInterfaces.Interfaces.Analytics;
using AddinInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    public class AnalyticsDataExcel : AnalyticsData
    {
        /// <summary>
        /// The context is dereferenced for the file ids before the null-conditional reads below
        /// run.
        /// </summary>
        public AnalyticsDataExcel(string action, ICallContext context)
        {
            Action = action;
            FileBoxId = context.FileBoxId();
            FileVersionId = context.FileVersionId();
            RibbonControlId = context?.RibbonControlId;
            // When no context flag is given, the action is assumed to come from the UI.
            UITriggered = context?.UITriggered ?? true;
            // With no control id, the entry point is null. Known context-menu ids map to
            // "context_menu", and every other control id maps to "ribbon".
            EntryPoint = string.IsNullOrEmpty(RibbonControlId) ? null :
                ContextMenuControlIds.Contains(RibbonControlId!) ? "context_menu" : "ribbon";
        }

        public string? RibbonControlId { get; }
        public bool UITriggered { get; }
        public string? EntryPoint { get; }

        public override string Source => AnalyticsConstants.EXCEL_SOURCE;
    }

    public class AnalyticsDataPowerPoint : AnalyticsData
    {
        public AnalyticsDataPowerPoint(string action, ICallContext context)
        {
            Action = action;
            this.FileBoxId = context.FileBoxId();
            this.FileVersionId = context.FileVersionId();
        }

        public override string Source => AnalyticsConstants.POWERPOINT_SOURCE;
    }
}
