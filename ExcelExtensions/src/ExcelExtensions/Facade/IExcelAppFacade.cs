/*
 * A narrow view of Excel's calculation mode and screen updating, letting callers take a substitute
 * for the live application.
 */
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions.Facade
{
    public interface IExcelAppFacade
    {
        bool SafeSetCalculationMode(XlCalculation xlCalculation);

        XlCalculation Calculation { get; }

        bool ScreenUpdating { get; set; }

        bool TryEnableScreenUpdatingAsync(bool enable);
    }
}
