/*
 * Holds an application's saved settings, with null meaning the value could not be read and will
 * not be restored.
 */
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions
{
    public class AppPropsState
    {
        public bool? DisplayAlerts { get; set; }
        public bool? EnableEvents { get; set; }
        public bool? ScreenUpdating { get; set; }
        public bool? AskToUpdateLinks { get; set; }
        public XlCalculation? XlCalculation { get; set; }
    }
}
