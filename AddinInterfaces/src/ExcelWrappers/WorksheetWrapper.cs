using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.ExcelWrappers
{
    /// <summary>
    /// Wrapper for Excel Worksheet.
    /// </summary>
    public class WorksheetWrapper
    {
        /// <summary>
        /// The worksheet is kept but no member uses it.
        /// </summary>
        private readonly Worksheet _worksheet;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorksheetWrapper"/> class.
        /// </summary>
        /// <param name="worksheet">The Excel Worksheet.</param>
        public WorksheetWrapper(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }
    }
}
