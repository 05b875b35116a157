using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using ExcelExtensions;

namespace AddinInterfaces.ForecastModule
{
    /// <summary>
    /// The other part of the partial ForecastModuleDesignHandler: the month columns read from the
    /// workbook's or one sheet's names. Written from its callers (GetForecastModuleInfo,
    /// GetLocalSheetForecastModule) over the shared GetForecastModuleColumns.
    /// </summary>
    public partial class ForecastModuleDesignHandler
    {
        private List<string> GetForecastModuleColumnsFromWorkbook(Workbook wb, int dynamicRangeId)
        {
            return GetForecastModuleColumns(name => wb.TryGetNamedValue(name), dynamicRangeId);
        }

        private List<string> GetForecastModuleColumnsFromWorksheet(_Worksheet sheet, int dynamicRangeId)
        {
            // A name the sheet does not hold is skipped, like a missing workbook name.
            return GetForecastModuleColumns(name => { try { return sheet.Names.Item(name); } catch { return null; } }, dynamicRangeId);
        }
    }
}
