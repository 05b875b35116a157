/*
 * Writes report-builder cell data into spreadsheet cells, then turns stored JSON back into live
 * formulas and values; it works on any spreadsheet library through the cell, range, worksheet and
 * style wrappers. TrySetCellData stores a cell's complex formula (compressed when long) or its
 * user-cell actions as JSON in the cell value. ExtractComplexFormulas reads that JSON back,
 * decompressing when needed, and sets the formula built by the formula builder, while
 * ExtractUserCellsSetData applies stored actions and collects the user cells. Errors are caught
 * per cell, so one bad cell does not stop a whole range.
 */
using System;
using System.Collections.Generic;
using TalveZo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Compression;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using DataType = Talvezo.DotNet.Models.DataType;
using Types = Talvezo.DotNet.Models.Types;

namespace TalveZo.DotNet.Infra.Services
{
    public class ReportDataUpdater<TWorkbook, TWorksheet, TRange, TCell, TStyle> : IReportDataUpdater<TWorksheet, TRange, TCell> 
        where TWorkbook : class
        where TWorksheet : class 
        where TRange : class 
        where TCell : class
        where TStyle : class
    {
        //Cell content should not exceed 8,192 bytes, after compression, there will be only a small quantity of upload files for which this limit is not enough, all the others are probably malformed
        private const int MaxCellValueLength = 8192;
        /// <summary>
        /// Decompression is attempted only on values longer than this that are not JSON and pass
        /// IsBase64, so short plain text is not passed to Decompress.
        /// </summary>
        private const int UnreasonableCellValueLength = 500;

        private readonly ICellWrapper<TWorksheet, TCell, TStyle> _cellWrapper;
        private readonly IRangeWrapper<TRange, TWorksheet, TCell> _rangeWrapper;
        private readonly IWorksheetWrapper<TWorkbook, TWorksheet, TCell> _worksheetWrapper;
        private readonly IReportFormulaBuilder<TWorksheet> _formulaBuilder;
        /// <summary>
        /// May be null; without it, styles go straight to the cell wrapper's SetStyle.
        /// </summary>
        private readonly IStyleWrapper<TWorkbook, TStyle> _styleWrapper;

        public ReportDataUpdater(IReportFormulaBuilder<TWorksheet> formulaBuilder, 
            IWorksheetWrapper<TWorkbook, TWorksheet, TCell> worksheetWrapper,
            IRangeWrapper<TRange, TWorksheet, TCell> rangeWrapper, 
            ICellWrapper<TWorksheet, TCell, TStyle> cellWrapper,
            IStyleWrapper<TWorkbook, TStyle> styleWrapper)
        {
            _formulaBuilder = formulaBuilder;
            _worksheetWrapper = worksheetWrapper;
            _rangeWrapper = rangeWrapper;
            _cellWrapper = cellWrapper;
            _styleWrapper = styleWrapper;
        }

        /// <summary>
        /// Returns the written cell, or default when cellData is null or any step throws, in which
        /// case the exception is logged as a warning. User cells and ordinary cells take separate
        /// branches, and styling runs only when formatCells is set.
        /// </summary>
        public TCell TrySetCellData(TWorksheet worksheet, ReportBuilderCellData cellData, int row, int column, int reportId, bool formatCells = false, ReportBuilderThemeData themeData = null)
        {
            try
            {
                if (cellData == null)
                {
                    return default;
                }

                var cell = _cellWrapper.GetCell(worksheet, row, column);

                // The cell's style key is looked up in the theme; without a theme or a key, no
                // style data is passed on.
                var cellStyleData = cellData.Style != null ? themeData?.CellStyles?.Get(cellData.Style) : null;
                var applyCellStyleAsCustom = themeData?.ApplyAsCustom ?? false;

                // For a user cell whose action value is absent or not JSON-like, the old formula
                // is cleared and the whole actions object is stored as camel-case JSON with nulls
                // kept, in the form SetCellData reads back; SkipSetDataJson stores null instead. A
                // JSON-like value leaves the cell untouched.
                if (cellData.IsUserCell)
                {
                    var value = cellData.Actions?.Value?.ToString();
                    if (value == null || !JsonUtils.CanBeJson(value))
                    {
                        _cellWrapper.SetFormula(cell, null); //cleanup old formula
                        _cellWrapper.SetValue(cell, cellData.Actions?.SkipSetDataJson == true
                            ? null
                            : JsonUtils.Serialize(cellData.Actions, isCamelCase: true, ignoreNullValues: false));
                    }
                }

                if (!cellData.IsUserCell)
                {
                    // The plain formula is set first; a complex formula is then stored as JSON
                    // text in the value, but only for a positive reportId, so that
                    // ExtractComplexFormulas can rebuild it.
                    _cellWrapper.SetFormula(cell, cellData.Formula);
                    if (cellData.ComplexFormula != null && reportId > 0)
                    {
                        var formulaStr = JsonUtils.Serialize(cellData.ComplexFormula, isCamelCase: true, ignoreNullValues: false);
                        // JSON longer than 8192 characters is compressed; the reader decompresses
                        // values over 500 characters that are not JSON and pass IsBase64.
                        if (formulaStr.Length > MaxCellValueLength)
                        {
                            formulaStr = StringCompression.Compress(formulaStr);
                        }

                        _cellWrapper.SetValue(cell, formulaStr);
                    }
                    else if (_cellWrapper.GetFormula(cell).IsNullOrWhiteSpace())
                    {
                        // A typed value is written only when the cell ended up with no formula, so
                        // cellData.Formula takes precedence over cellData.Value.
                        PutCellValue(cell, cellData, cellData?.Type);
                    }
                }

                if (formatCells)
                {
                    var workbook = _worksheetWrapper.GetWorkbook(worksheet);

                    // In custom mode the theme style is registered on the workbook under the
                    // cell's style key and applied, then SetStyle runs again with no style data
                    // and the flag true. Otherwise the theme style data and cell data go to
                    // SetStyle in a single call with the flag false.
                    if (applyCellStyleAsCustom && _styleWrapper != null && cellStyleData != null)
                    {
                        var newStyle = _styleWrapper.AddOrUpdateStyle(workbook, cellData.Style, cellStyleData);
                        if (newStyle != null)
                        {
                            _cellWrapper.SetStyle(cell, newStyle);
                            _cellWrapper.SetStyle(cell, styleData: null, cellData: cellData, true);
                        }
                    }
                    else
                    {
                        _cellWrapper.SetStyle(cell, cellStyleData, cellData, false);
                    }

                    if (cellData.ConditionalFormatting != null)
                    {
                        // The conditional-formatting key is resolved in the theme's icon-set
                        // table; a missing theme passes null to the wrapper.
                        var cfData = themeData?.IconSetConditionalFormatting?.Get(cellData.ConditionalFormatting);
                        _cellWrapper.SetConditionalFormatting(cell, cfData);
                    }
                }

                return cell;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionWarn(e, "ExcelReportDataUpdater.TrySetCellData");
            }

            return default;
        }

        /// <summary>
        /// Rebuilds formulas cell by cell; a cell that throws is skipped and counted, and a single
        /// warning with the count is logged at the end.
        /// </summary>
        public void ExtractComplexFormulas(TRange range, int reportId, string reportKind)
        {
            if (range == null)
            {
                return;
            }

            var count = 0;
            foreach (var cell in _rangeWrapper.GetCells(range))
            {
                try
                {
                    ExtractComplexFormula(_rangeWrapper.GetWorksheet(range), cell, reportId, reportKind);
                }
                catch
                {
                    count++;
                }
            }
            
            if (count > 0)
            {
                LogHelper.Warn($"{GetType().Name}.{nameof(ExtractComplexFormulas)} - warning quantity: {count}");
            }
        }

        /// <summary>
        /// Applies stored user-cell actions to every cell of the range and returns the cells whose
        /// actions have IsUserCell set; a null range gives an empty list.
        /// </summary>
        public List<TCell> ExtractUserCellsSetData(TRange range, int reportId)
        {
            var userCellsWithFormulas = new List<TCell>();
            if (range == null)
            {
                return userCellsWithFormulas;
            }

            foreach (var cell in _rangeWrapper.GetCells(range))
            {
                if (SetCellData(cell))
                {
                    userCellsWithFormulas.Add(cell);
                }
            }

            return userCellsWithFormulas;
        }

        /// <summary>
        /// A null type writes nothing. Types.FromString turns the type name into the data type
        /// passed to PutValue, and a failure there is logged, not thrown.
        /// </summary>
        private void PutCellValue(TCell cell, ReportBuilderCellData cellData, string type)
        {
            if (type == null)
            {
                return;
            }

            try
            {
                var cellDataType = Types.FromString(type);
                _cellWrapper.PutValue(cell, cellData?.Value, cellDataType);
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{nameof(PutCellValue)}");
            }
        }

        private bool TryExtractComplexFormula(TWorksheet ws, TCell cell, int reportId, string reportKind)
        {
            string complexFormula = null;
            try
            {
                if (cell == null)
                {
                    return false;
                }

                complexFormula = _cellWrapper.GetStringValue(cell);
                if (complexFormula == null)
                {
                    return false;
                }

                if (complexFormula.Length > UnreasonableCellValueLength && !JsonUtils.CanBeJson(complexFormula) && complexFormula.IsBase64())
                {
                    complexFormula = StringCompression.Decompress(complexFormula);
                }

                if (!JsonUtils.CanBeJson(complexFormula))
                {
                    return false;
                }

                var formula = JsonUtils.Deserialize<ReportBuilderFormula>(complexFormula);
                if (formula != null && formula.Function != null && !formula.Parameters.IsNullOrEmpty() &&
                    _worksheetWrapper.GetName(ws) != null)
                {
                    var serializedFormula = _formulaBuilder.BuildFormula(ws, formula, reportId, reportKind);
                    if (serializedFormula != null)
                    {
                        _cellWrapper.SetFormula(cell, serializedFormula);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{GetType().Name}.{nameof(TryExtractComplexFormula)} - Failed! complexFormula = " + complexFormula);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads the cell's text and decompresses it when it looks compressed. If it then parses
        /// into a formula with a function, at least one parameter and a named worksheet, the built
        /// formula is set on the cell. Exceptions propagate to ExtractComplexFormulas.
        /// </summary>
        private void ExtractComplexFormula(TWorksheet ws, TCell cell, int reportId, string reportKind)
        {
            if (cell == null)
            {
                return;
            }

            var complexFormula = _cellWrapper.GetStringValue(cell);
            if (complexFormula == null)
            {
                return;
            }

            if (complexFormula.Length > UnreasonableCellValueLength && !JsonUtils.CanBeJson(complexFormula) && complexFormula.IsBase64())
            {
                complexFormula = StringCompression.Decompress(complexFormula);
            }

            // Non-JSON text is ordinary cell content and is left as is.
            if (!JsonUtils.CanBeJson(complexFormula))
            {
                return;
            }

            var formula = JsonUtils.Deserialize<ReportBuilderFormula>(complexFormula);
            if (formula != null && formula.Function != null && !formula.Parameters.IsNullOrEmpty() &&
                _worksheetWrapper.GetName(ws) != null)
            {
                var serializedFormula = _formulaBuilder.BuildFormula(ws, formula, reportId, reportKind);
                // A null from the builder, which it returns on a build error, leaves the stored
                // JSON in place.
                if (serializedFormula != null)
                {
                    _cellWrapper.SetFormula(cell, serializedFormula);
                }
            }
        }

        /// <summary>
        /// Returns true only when the cell holds JSON that deserialises to actions with IsUserCell
        /// set; null, non-JSON or throwing input gives false.
        /// </summary>
        private bool SetCellData(TCell cell)
        {
            try
            {
                if (cell == null)
                {
                    return false;
                }

                var userCellData = _cellWrapper.GetStringValue(cell);
                if (userCellData == null || !JsonUtils.CanBeJson(userCellData))
                {
                    return false;
                }

                var userCellActions = JsonUtils.Deserialize<ReportBuilderCellDataActions>(userCellData);
                if (userCellActions != null)
                {
                    // CleanCell empties both the value and the formula. Otherwise the stored
                    // formula is set, and the stored value is written only if no formula resulted.
                    if (userCellActions.CleanCell)
                    {
                        _cellWrapper.SetValue(cell, null);
                        _cellWrapper.SetFormula(cell, null);
                    }
                    else
                    {
                        _cellWrapper.SetFormula(cell, userCellActions.Formula);
                        if (_cellWrapper.GetFormula(cell).IsNullOrEmpty())
                        {
                            _cellWrapper.SetValue(cell, userCellActions.Value);
                        }
                    }

                    return userCellActions.IsUserCell;
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }
    }
}
