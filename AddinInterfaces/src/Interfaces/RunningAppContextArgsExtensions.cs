using AddinInterfaces.Interfaces;
using ExcelExtensions.Facade;
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions.Extensions
{
    /// <summary>
    /// Written from its caller (CalculationModeSwitcher, which imports this namespace): the Excel
    /// application of the running context behind IExcelAppFacade.
    /// </summary>
    public static class RunningAppContextArgsExtensions
    {
        public static IExcelAppFacade GetExcelAppFacade(this IRunningAppContextArgs args)
        {
            return new ExcelAppFacade((Application)args.App);
        }
    }
}
