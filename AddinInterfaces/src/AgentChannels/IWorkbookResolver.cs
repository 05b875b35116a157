namespace AddinInterfaces.AgentChannels
{
    public interface IWorkbookResolver
    {
        /// <summary>
        /// Returns a workbook found by file name; behaviour when nothing matches is up to the
        /// implementation.
        /// </summary>
        Microsoft.Office.Interop.Excel.Workbook ResolveByFileName(string fileName);
        void ActivateWorkbook(Microsoft.Office.Interop.Excel.Workbook wb);

        /// <summary>
        /// Activate the worksheet with the given name in the resolved workbook.
        /// Returns false if the sheet is absent.
        /// </summary>
        bool ActivateSheet(Microsoft.Office.Interop.Excel.Workbook wb, string sheetName);

        /// <summary>
        /// Activate the worksheet then set the active cell/range in the resolved workbook.
        /// Accepts an A1-style address (e.g. "B5" or "A1:C3").
        /// Returns false if the sheet is absent or the address is invalid.
        /// </summary>
        bool SelectRange(Microsoft.Office.Interop.Excel.Workbook wb, string cellAddress);
    }
}
