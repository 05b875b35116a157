using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.ExcelWrappers
{
    /// <summary>
    /// Wrapper for Excel Workbook that provides access to Names collection.
    /// </summary>
    public class WorkbookWrapper
    {
        private readonly Workbook _workbook;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkbookWrapper"/> class.
        /// </summary>
        /// <param name="workbook">The Excel Workbook.</param>
        public WorkbookWrapper(Workbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// Gets the Names collection wrapped in <see cref="NamesWrapper"/>.
        /// </summary>
        public NamesWrapper Names => new NamesWrapper(_workbook.Names);
    }
}
