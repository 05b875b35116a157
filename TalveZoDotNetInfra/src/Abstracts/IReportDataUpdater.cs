/*
 * Declares writing report cell data into a worksheet at a given row and column, with optional
 * formatting and theme data. It also declares extracting complex formulas and user-set cells from
 * a range for a report id.
 */
using Talvezo.DotNet.Models.ReportBuilder;
using System.Collections.Generic;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IReportDataUpdater<in TWorksheet, TRange, TCell>
        where TWorksheet : class
    {
        /// <summary>
        /// Returns the cell type; formatCells defaults to false and themeData to null.
        /// </summary>
        TCell TrySetCellData(TWorksheet worksheet, ReportBuilderCellData cellData, int row, int column,
            int reportId, bool formatCells = false, ReportBuilderThemeData themeData = null);

        void ExtractComplexFormulas(TRange range, int reportId, string reportKind);

        List<TCell> ExtractUserCellsSetData(TRange range, int reportId);
    }
}
