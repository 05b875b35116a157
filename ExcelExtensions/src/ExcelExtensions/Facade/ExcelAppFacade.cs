/*
 * Wraps an Excel Application behind IExcelAppFacade: each member forwards straight to the held
 * application, and the two Safe/Try methods go through extension helpers on it, so callers can
 * work against the interface.
 */
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions.Facade
{
    public class ExcelAppFacade : IExcelAppFacade
    {
        /// <summary>
        /// Never reassigned; it is set once in the constructor, with no null check.
        /// </summary>
        private readonly Application _excelApp;

        public ExcelAppFacade(Application app)
        {
            _excelApp = app;
        }

        public XlCalculation Calculation => _excelApp.Calculation;

        public bool ScreenUpdating
        {
            get { return _excelApp.ScreenUpdating; }
            set { _excelApp.ScreenUpdating = value; }
        }

        public bool TryEnableScreenUpdatingAsync(bool enable)
        {
            return _excelApp.SafeEnableScreenUpdatingAsync(enable);
        }

        public bool SafeSetCalculationMode(XlCalculation xlCalculation)
        {
            return _excelApp.SafeSetCalculationMode(xlCalculation);
        }
    }
}
