using ExcelExtensions.FeatureFlags;
using ExcelFormulaParser;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Extensions;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace ExcelExtensions
{
    public static class RangeExtensions
    {
        private const uint XL_REFUSED_HRESULT = 0x800A03EC;

        public static string GENERAL_FORMAT = "General";
        public static string TEXT_FORMAT = "@";

        public static string _specialCharsRemoveRegEx =
            @"(\s+|@|&|\+|,|/|;|\*|\\|%|!|\=|\[|\]|\<|\>|\?|\~|`|'|\(|\)|\<|\>|-|#|""|{|}|:|\|)";
        
        // List of Excel volatile functions that should trigger refresh
        public static string[] _excelVolatileFormulas = new[] 
        { 
            "NOW", "TODAY", "RANDBETWEEN", "OFFSET", "INDIRECT", "INFO", "CELL", "SUMIF"
        };
        
        /// <summary>
        /// A function to remove weird chars from string.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string SafeNameForNamedRange(this string name)
        {
            // Spaces and the listed symbols are removed, not replaced. A null input returns null.
            return name != null ? Regex.Replace(name, _specialCharsRemoveRegEx, "") : null;
        }
        
        public static bool HasVolatileFormula(this Range range)
        {
            string formula = TryGetFormula(range);
            if (formula.IsNullOrWhiteSpace())
            {
                return false;
            }
            // Simple check for common volatile functions
            return formula.ContainsAnyNoCase(_excelVolatileFormulas);
        }

        

        public static bool FreezePanes(this Range range)
        {
            try
            {
                var firstCell = range.FirstCell();
                if (firstCell == null)
                {
                    return false;
                }
                
                // The active cell is saved and then restored, because freezing panes works at the
                // active cell and would otherwise move the user's selection.
                var currCell = firstCell.Application.ActiveCell;
                firstCell.Activate();
                // Panes freeze above and to the left of the activated first cell.
                firstCell.Application.ActiveWindow.FreezePanes = true;
                currCell?.Activate();
            }
            catch(Exception ex)
            {
                ex.LogExceptionError(nameof(FreezePanes));
                return false;
            }
            
            return true;
        }
        
        public static IList<Range> GetUniqueColumns(this Range range)
        {
            var uniqueColumns = new List<Range>();

            foreach (Range r in range)
            {
                var index = r.Column;

                // This is a linear scan over the list, so it costs O(cells × columns). The first
                // cell seen in each column is the one kept.
                if (uniqueColumns.Any(k => k.Column == index))
                    continue;

                uniqueColumns.Add(r);
            }

            return uniqueColumns;
        }

        public static bool TrySetValue(this Range range, object value)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }
                
                range.Value = value;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetValue));
                return false;
            }

            return true;
        }

        public static bool IsExcelDropdownList(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }
                
                // InCellDropdown throws when the range has no validation, so a throw means false.
                return range.Validation.InCellDropdown;
            }
            catch (Exception ex)
            {
                // Do not throw catch here is used to check if value is valid or not.
                ex.LogExceptionWarn(nameof(IsExcelDropdownList));
            }

            return false;
        }
        
        public static string StringValue(this Range range)
        {
            try
            {
                // Value is read twice, once for the null check and again for ToString.
                return range.Value == null ? null : range.Value.ToString();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(StringValue));
            }

            return null;
        }

        /// <summary>
        /// Get the range with a specif Row and Column offset from the specified range. 
        /// NOTE: This is fast but you an not call it after row or col is added. 
        /// </summary>
        /// <param name="firstCell"></param>
        /// <param name="rowOffset">Row offset</param>
        /// <param name="columnOffset">column offset</param>
        /// <returns>Range for the specified row and col offset</returns>
        public static Range GetRangeByOffset(this Range firstCell, int rowOffset, int columnOffset)
        {
            try
            {
                Range result = firstCell.Offset[rowOffset, columnOffset];
                return result == null ? null : firstCell.Worksheet.Range[firstCell, result];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetRangeByOffset));
                return null;
            }
        }

        /// <summary>
        /// The cell above the seconded checked.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range PrevRow(this Range range)
        {
            try
            {
                return range.Offset[-1, 0];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(PrevRow));
            }

            return null;
        }

        /// <summary>
        /// Iterate of cells in a new row until next empty column.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range NextEmptyColumnAndRow(this Range range)
        {
            try
            {
                var firstCellInRow = range;
                while (true)
                {
                    var firstCellValue = firstCellInRow.Value;
                    // Check if there is something in the next row, if no, this is an empty cell we can use.
                    if (firstCellValue == null && NextRow(firstCellInRow).Value == null)
                    {
                        return firstCellInRow;
                    }

                    // The loop has no upper bound. At the last column, NextCol returns null, and
                    // the next read throws and ends the loop through the catch.
                    firstCellInRow = firstCellInRow.NextCol();
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("NextEmptyColumn");
            }

            return null;
        }

        /// <summary>
        /// Should get the top left cell of the range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range FirstCell(this Range range)
        {
            try
            {
                return range._Default[1, 1];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(FirstCell));
            }

            return null;
        }

        /// <summary>
        /// Should get the bottom right cell of the range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range LastCell(this Range range)
        {
            try
            {
                return range._Default[range.Rows.Count, range.Columns.Count];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(LastCell));
            }

            return null;
        }

        /// <summary>
        /// The cell below the cells checked.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range NextRow(this Range range)
        {
            try
            {
                return range.Offset[1, 0];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(NextRow));
            }

            return null;
        }

        /// <summary>
        /// The cell to the left
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range PrevCol(this Range range)
        {
            try
            {
                return range.Offset[0, -1];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(PrevCol));
            }

            return null;
        }

        /// <summary>
        /// The cell to the right.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range NextCol(this Range range)
        {
            try
            {
                return range.Offset[0, 1];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(NextCol));
            }

            return null;
        }

        /// <summary>
        /// Get the row with row offset from range, number of columns will be like original range,
        /// meaning, if range in columns 1-3, the row will be 1-3 and only use the relevant row offset.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static Range GetRowOffset(this Range range, int offset)
        {
            try
            {
                var offsetCell = range.Offset[offset, 0];
                if (offsetCell == null)
                {
                    return null;
                }
                
                // The width is kept: with a 3-column range starting at column 4, the new row spans
                // columns 4 to 6.
                var lastColumn = range.Columns.Count - 1 + offsetCell.Column;
                return range.Worksheet.TryCreateRange(
                    offsetCell.Row,
                    offsetCell.Column,
                    offsetCell.Row,
                    lastColumn);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetRowOffset));
            }

            return null;
        }

        /// <summary>
        /// Get column with offset from range, rows will be like the original range,
        /// if range is rows 1-3, columns will be 1-3.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static Range GetColumnOffset(this Range range, int offset)
        {
            try
            {
                if (range == null)
                {
                    return null;
                }
                
                var offsetCell = range.Offset[0, offset];
                if (offsetCell == null)
                {
                    return null;
                }
                
                // The height is kept: with a 3-row range starting at row 7, the new column spans
                // rows 7 to 9.
                var lastRow = range.Rows.Count - 1 + offsetCell.Row;
                return range.Worksheet.TryCreateRange(
                    offsetCell.Row,
                    offsetCell.Column,
                    lastRow,
                    offsetCell.Column);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetColumnOffset));
            }

            return null;
        }

        /// <summary>
        /// Gets the last row of the cells, the next row to the last will have the same number of
        /// columns of the range, only in the specified columns in range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range GetLastRow(this Range range)
        {
            try
            {
                // The offset is 0-based, so the last row is at Rows.Count - 1.
                return range.GetRowOffset(range.Rows.Count - 1);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetLastRow));
            }

            return null;
        }
        
        public static Range GetLastColumn(this Range range)
        {
            try
            {
                return range.GetColumnOffset(range.Columns.Count - 1);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetLastRow));
            }

            return null;
        }

        public static void TryClear(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return;
                }
                
                range.Clear();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryClear));
            }
        }
        
        /// <summary>
        /// Try to get the parent sheet of the range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static _Worksheet TryGetParentSheet(this Range range)
        {
            try
            {
                return range?.Parent;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetParentSheet));
            }

            return null;
        }

        /// <summary>
        /// Try to get the parent sheet name of the range.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static string TryGetParentSheetName(this Range range)
        {
            try
            {
                var sheet = range.TryGetParentSheet();
                if (sheet != null)
                {
                    return sheet.Name;
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetParentSheetName));
            }

            return null;
        }

        /// <summary>
        /// Try to get the full address of the range.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="withApostrophe"></param>
        /// <returns></returns>
        public static string TryGetFullAddress(this Range range, bool withApostrophe = true)
        {
            try
            {
                var address = range?.get_Address(true, true, XlReferenceStyle.xlA1, true);
                if (!withApostrophe && !string.IsNullOrWhiteSpace(address))
                {
                    // With withApostrophe set to false, the quotes around the sheet name are
                    // removed. The address has no workbook part because it is an external
                    // reference built from a single range.
                    var splitAddress = address.Split('!');
                    var sheetName = splitAddress[0].Trim('\'');
                    var fullRangeAddress = splitAddress[1];
                    address = $"{sheetName}!{fullRangeAddress}";
                }

                return address;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetFullAddress));
            }

            return null;
        }

        /// <summary>
        /// Try to et full address without excel worksheet name.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="withApostrophe"></param>
        /// <param name="removeDollarSigns"></param>
        /// <returns></returns>
        public static string TryGetFullAddressWithoutExcelName(this Range range, bool withApostrophe = false, bool removeDollarSigns = false)
        {
            try
            {
                var address = range.TryGetAddress();
                if (string.IsNullOrWhiteSpace(address))
                {
                    return address;
                }

                if (removeDollarSigns)
                {
                    address = address.Replace("$", string.Empty);
                }

                // This is built from the sheet name and the local address, so it never carries the
                // workbook name. The quotes are added only on request.
                return withApostrophe ? $"'{range.Worksheet.Name}'!{address}" : $"{range.Worksheet.Name}!{address}";
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetFullAddressWithoutExcelName));
            }

            return null;
        }

        /// <summary>
        /// Try to get range cell address.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static string TryGetAddress(this Range range)
        {
            try
            {
                return range?.get_Address();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetAddress));
            }

            return null;
        }

        /// <summary>
        /// Try to get range cell address.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static string TryGetAddress(this Range range, object rowAbsolute, object columnAbsolute, XlReferenceStyle referenceStyle, object external)
        {
            try
            {
                return range?.get_Address(rowAbsolute, columnAbsolute, referenceStyle, external, Type.Missing);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetAddress));
            }

            return null;
        }
        
        /// <summary>
        /// Try to get the formula in range.
        /// </summary>
        /// <param name="range">The range to get formula from</param>
        /// <returns>The formula or null. This can return formula separated with tabs if range has multiple cells</returns>
        public static string TryGetFormula(this Range range)
        {
            try
            {
                return range?.Formula;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetFormula));
            }
            return null;
        }

        /// <summary>
        /// Check if range is an empty cell.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool IsEmptyCell(this Range range)
        {
            try
            {
                return range != null && !range.HasValue() && !range.HasFormulaValue();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(IsEmptyCell));
            }

            return false;
        }

        /// <summary>
        /// Checks if the range has any value in it (not formula value).
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool HasValue(this Range range)
        {
            try
            {
                return range != null && range.Value2 != null;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(HasValue));
            }

            return false;
        }

        /// <summary>
        /// Checks if the range has any formula value.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool HasFormulaValue(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }

                var formula = range.Formula as string;
                return formula != null && !formula.IsNullOrWhiteSpace() && formula[0] == '=';
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(HasFormulaValue));
            }

            return false;
        }

        /// <summary>
        /// Checks if at least one cell in the given range contains a formula.
        /// </summary>
        public static bool HasAnyFormula(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }

                // For a mixed range, Excel returns null instead of a bool. A mix still contains at
                // least one formula, so a non-bool result counts as true.
                return range.HasFormula is bool hasFormula ? hasFormula : true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(HasAnyFormula));
            }

            return false;
        }

        /// <summary>
        /// Probes only the first and last rows of the range — not the whole range.
        /// Each row is checked for a formula with the same detection as HasAnyFormula:
        ///  * 0 when the first row carries a formula,
        ///  * the offset of the last row when only the last row carries one,
        ///  * -1 when neither carries one, or on error.
        /// </summary>
        public static int TryGetFirstFormulaRowOffset(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return -1;
                }

                // Rows[1] is relative to the range, not to the sheet.
                if (range.Rows[1] is Range firstRow && firstRow.HasAnyFormula())
                {
                    return 0;
                }

                int rowsCount = range.Rows.Count;
                if (rowsCount > 1 && range.Rows[rowsCount] is Range lastRow && lastRow.HasAnyFormula())
                {
                    // The offset is 0-based from the first row, so a 5-row range with formulas
                    // only in row 5 returns 4.
                    return rowsCount - 1;
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetFirstFormulaRowOffset));
            }

            return -1;
        }

        /// <summary>
        /// Gets number of rows for the range
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static int TryGetRowsCount(this Range range)
        {
            try
            {
                return range?.Rows.Count ?? 0;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetRowsCount));
            }

            return 0;
        }

        /// <summary>
        /// Try to set string formula to range.
        /// </summary>
        /// <param name="range">The range to set formula</param>
        /// <param name="formula">The formula to set</param>
        public static void TrySetFormula(this Range range, object formula)
        {
            try
            {
                if (range == null)
                {
                    return;
                }
                
                range.Formula = formula;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetFormula));
            }
        }
        
        /// <summary>
        /// Try to copy a the range as a picture.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="retires"></param>
        /// <returns></returns>
        public static bool TryCopyAsPicture(this Range range, int retires = 3)
        {
            var res = false;
            try
            {
                if (range == null)
                {
                    return false;
                }
                
                // Selecting the range first is needed before copying it as a picture. Transient
                // clipboard failures are retried with a 100 ms pause.
                range.Select();
                for (var retry = 0; retry < retires; retry++)
                {
                    try
                    {
                        range.CopyPicture(XlPictureAppearance.xlScreen, XlCopyPictureFormat.xlPicture);
                        res = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionWarn(nameof(TryCopyAsPicture));
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryCopyAsPicture));
            }

            return res;
        }

        public static object TryGetFormat(this Range range)
        {
            try
            {
                return range?.NumberFormat;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetFormat));
            }

            return null;
        }

        public static void TrySetFormat(this Range range, string format)
        {
            try
            {
                if (range == null)
                {
                    return;
                }
                
                range.NumberFormat = format;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetFormat));
            }
        }

        /// <summary>
        /// Try to set percentage format.
        /// </summary>
        /// <param name="range">Range to set</param>
        /// <param name="negativeRed">true to have negative red, false to have only in parentheses.</param>
        /// <param name="decimals">Num of decimals.</param>
        public static void TrySetPercentageFormat(this Range range, bool negativeRed, int decimals = 3)
        {
            try
            {
                // For example, decimals = 3 gives "0.000%", and with negativeRed it becomes
                // "0.000%;[Red]-0.000%". Zero or fewer decimals gives "0%".
                var zeros = string.Join("", Enumerable.Repeat('0', decimals));
                var zerosStr = !zeros.IsNullOrWhiteSpace() ? $".{zeros}" : "";
                var format = $"0{zerosStr}%";
                if (negativeRed)
                {
                    format += $";[Red]-{format}"; //Percentage format with negative numbers red color.
                }

                TrySetFormat(range, format ?? "");
                // Ignore some excel errors, for example when range contains text.
                for (var i = 1; i < 7; i++) //Set 1-6 ignored.
                {
                    try
                    {
                        range.Errors[i].Ignore = true;
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionWarn($"TrySetPercentageFormat - ignore error {i}");
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetPercentageFormat));
            }
        }
        
        /// <summary>
        /// Set the font of the cell
        /// </summary>
        /// <param name="range"></param>
        /// <param name="color"></param>
        public static void TrySetFontColor(this Range range, Color color)
        {
            try
            {
                range.Font.Color = ColorTranslator.ToOle(color);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetFontColor));
            }
        }
        
        /// <summary>
        /// Set the back ground color of the cell.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="color"></param>
        public static void TrySetColor(this Range range, Color color)
        {
            try
            {
                range.TrySetColor(ColorTranslator.ToOle(color));
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetColor));
            }
        }
        
        /// <summary>
        /// Set The back ground color 
        /// </summary>
        /// <param name="range"></param>
        /// <param name="oleColor"></param>
        public static void TrySetColor(this Range range, int oleColor)
        {
            try
            {
                range.Interior.Color = oleColor;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetColor));
            }
        }
        
        /// <summary>
        /// Try to set decimal format.
        /// </summary>
        /// <param name="range"></param>
        public static void TrySetDecimalFormat(this Range range)
        {
            try
            {
                range.TrySetFormat("0.000");
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetDecimalFormat));
            }
        }
        
        /// <summary>
        /// Set to be general format.
        /// </summary>
        /// <param name="range"></param>
        public static void TrySetGeneralFormat(this Range range)
        {
            try
            {
                // An empty format string is written here, not GENERAL_FORMAT.
                range.TrySetFormat("");
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetGeneralFormat));
            }
        }
        
        /// <summary>
        /// Set to be text format.
        /// </summary>
        /// <param name="range"></param>
        public static void TrySetTextFormat(this Range range)
        {
            try
            {
                range.TrySetFormat(RangeExtensions.TEXT_FORMAT);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetTextFormat));
            }
        }

        /// <summary>
        /// Get the name of the named range the cell belongs to.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static string GetSafeRangeName(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return null;
                }

                return range.Name.Name;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Get the first cell out of the range:
        /// 1) If range is a single cell will return it.
        /// 2) If not return the top left cell.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range GetStart(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return null;
                }

                // CountLarge is never 0 for a live range, so this in practice returns the first
                // cell by linear index.
                return range.CountLarge == 0 ? range : range._Default[1];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetStart));
            }

            return null;
        }
        
        /// <summary>
        /// Try to get range by name or row andcol e.g. "A1:b2"
        /// </summary>
        /// <param name="range"></param>
        /// <param name="addressOrName"></param>
        /// <returns></returns>
        public static Range GetByAddress(this Range range, string addressOrName)
        {
            try
            {
                return range.Range[addressOrName];
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetByAddress));
            }
            return null;
        }

        /// <summary>
        /// Get the last cell out of the range:
        /// 1) If range is a single cell will return it.
        /// 2) If not return the most bottom-right cell.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range GetEnd(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return null;
                }

                var cnt = range.CountLarge;
                if (cnt <= 0)
                {
                    return range;
                }

                // The _Default indexer takes an int, so a count above int.MaxValue, as for a
                // whole-sheet range, uses LastCell instead.
                if (cnt <= int.MaxValue)
                {
                    // The linear index runs row by row, so the last index is the bottom-right cell
                    // of a single-area range.
                    return range._Default[(int)cnt];
                }

                return range.LastCell();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetEnd));
            }

            return null;
        }
        
        /// <summary>
        /// Check if there are merged cells in the range using MergeCells property.
        /// </summary>
        /// <returns></returns>
        public static bool HasMergedCells(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }

                // A range where only some cells are merged returns null, which still means it has merged cells.
                return !(range.MergeCells is bool merged) || merged;
            }
            catch
            {
            }

            return false;
        }
        
        /// <summary>
        /// Check if range is null or empty.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this Range range)
        {
            try
            {
                // A COM failure counts as empty.
                return range == null || range.CountLarge == 0;
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Try to set address of named range, will send address of the form "Sheet1!A1:B3"
        /// </summary>
        /// <param name="namedRange"></param>
        /// <param name="sheetName"></param>
        /// <param name="newAddress"></param>
        public static bool TrySetAddress(this Name namedRange, string sheetName, string newAddress)
        {
            try
            {
                if (sheetName.IsNullOrWhiteSpace() || newAddress.IsNullOrWhiteSpace())
                {
                    return false;
                }
                
                // The sheet name is always quoted, so names with spaces or symbols still parse.
                // The result is checked by resolving the name back to a range.
                namedRange.RefersTo = $"='{sheetName}'!{newAddress}";
                // A RefersTo that Excel accepts but cannot resolve to a range returns false.
                return namedRange.SafeGetRange() != null;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySetAddress));
                return false;
            }
        }
        
        public static Range SafeGetRange(this Name name)
        {
            try
            {
                return name.RefersToRange;
            }
            catch
            {
            }

            return null;
        }
        
        public static void Dump(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return;
                }

                foreach (Range cell in range)
                {
                    LogHelper.Debug(
                        $"Dump {cell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]} val={cell.get_Value(Type.Missing)} val2={cell.Value2} formula={cell.Formula}");
                }
            }
            catch
            {
            }
        }
        
        public static double SumRange(this Range range, Func<double, double> check, CancellationToken cts)
        {
            double total = 0;
            foreach (Range cell in range)
            {
                try
                {
                    // Cancellation returns the partial total reached so far, not zero.
                    if (cts.IsCancellationRequested)
                    {
                        return total;
                    }

                    var val = cell.get_Value(Type.Missing);
                    // Text and empty cells are skipped. The value is passed through the caller's
                    // check before it is added.
                    if (val == null || val is string)
                    {
                        continue;
                    }

                    object value = cell.get_Value(Type.Missing);
                    total += check(value.ToDoubleOrZero());
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError(nameof(SumRange));
                }
            }

            return total;
        }

        /// <summary>
        /// Try to clear the content and format of the range
        /// </summary>
        /// <param name="range"></param>
        public static void TryClearContentAndFormats(this Range range)
        {
            try
            {
                range.TryClearContents();
                range.TryClearFormats();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryClearContentAndFormats));
            }
        }

        /// <summary>
        /// Try to clear the cell formatting.
        /// </summary>
        /// <param name="range"></param>
        public static void TryClearFormats(this Range range)
        {
            try
            {
                range?.ClearFormats();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryClearFormats));
            }
        }

        /// <summary>
        /// Try to clear the cell contents.
        /// </summary>
        /// <param name="range"></param>
        public static void TryClearContents(this Range range)
        {
            try
            {
                range?.ClearContents();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryClearContents));
            }
        }

        /// <summary>
        /// Try to auto size columns for cells.
        /// </summary>
        /// <param name="range"></param>
        public static void TryAutoFit(this Range range)
        {
            try
            {
                range?.AutoFit();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryAutoFit));
            }
        }

        /// <summary>
        /// Try to set column width.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="width"></param>
        public static void TrySetColumnWidth(this Range range, double width)
        {
            try
            {
                if (range == null)
                {
                    return;
                }
                
                range.ColumnWidth = width;
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TrySetColumnWidth));
            }
        }

        /// <summary>
        /// Try to get width of column.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static double? TryGetColumnWidth(this Range range)
        {
            try
            {
                return (double?) range?.ColumnWidth;
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryGetColumnWidth));
            }

            return null;
        }

        /// <summary>
        /// Set the height of a row.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="height"></param>
        public static void TrySetRowHeight(this Range range, double height)
        {
            try
            {
                if (range == null)
                {
                    return;
                }
                
                range.RowHeight = height;
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TrySetRowHeight));
            }
        }

        /// <summary>
        /// Gets the height of the row.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static double? TryGetRowHeight(this Range range)
        {
            try
            {
                return (double?) range?.RowHeight;
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryGetRowHeight));
            }

            return null;
        }

        /// <summary>
        /// Gets a set of address of cells in the range
        /// </summary>
        /// <param name="range"></param>
        /// <returns>HashSet of addresses</returns>
        public static HashSet<string> TryGetAddresses(this Range range)
        {
            var addresses = new HashSet<string>();
            try
            {
                if (range == null)
                {
                    return addresses;
                }

                foreach (Range cell in range)
                {
                    addresses.Add(cell.TryGetAddress());
                }
            }
            catch
            {
            }

            return addresses;
        }

        /// <summary>
        /// Try to get formula from a cell.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="formulaName"></param>
        /// <param name="minParams"></param>
        /// <returns></returns>
        public static ExcelFormula TryGetFormula(this Range cell, string formulaName, int minParams)
        {
            // This throws if parsing fails. Unlike most helpers here, it has no try block.
            var formula = new ExcelFormula(cell.Formula);
            var foundFormula = formula.FirstFunctionByName(formulaName);
            if (foundFormula == null)
            {
                return null;
            }

            var formulaOperands = formula.GetOperands();
            if (formulaOperands.Count < minParams)
            {
                LogHelper.Error($"Error parsing {formulaName} function, has only {formulaOperands.Count} parameters.");
                return null;
            }

            return formula;
        }

        /// <summary>
        /// Change text formatting to General and back to text format, this will revaluate the formula in that cell.
        /// </summary>
        /// <param name="cell">The cell to revaluate.</param>
        public static bool ForceChangeFormula(this Range cell)
        {
            var originalFormat = cell.NumberFormat as string;
            // If range is not in TEXT format add a space char at end to make excel reevaluate the formula.
            if (originalFormat != TEXT_FORMAT)
            {
                // For a cell that is not text-formatted, appending a trailing space makes Excel
                // re-enter the formula and re-evaluate it without changing its meaning.
                cell.Formula = cell.Formula + " ";
                return true;
            }
            
            // Formula is in TEXT format, if this is not a Formula
            object hasFormula = cell.HasFormula;
            // A text cell with no formula holds plain text. Re-entering it would change the stored
            // value, so nothing is done.
            if (hasFormula is bool isFormula && !isFormula)
            {
                return false;
            }

            // If the range mixes formulas and values, re-enter each formula cell on its own and leave values untouched.
            if (!(hasFormula is bool))
            {
                foreach (Range subCell in cell)
                {
                    if (subCell.HasFormulaValue())
                    {
                        ForceChangeFormula(subCell);
                    }
                }
                return true;
            }

            // Cell is a formula and text formatted, change to general format, add a space at the end of the formula and than change back to text format.
            try
            {
                cell.NumberFormat = GENERAL_FORMAT;
            }
            catch (COMException ex) when (ex.HResult == unchecked((int)XL_REFUSED_HRESULT))
            {
                // The cell refused the switch to General. Re-entering the formula as a string would
                // freeze it into a dead text value, so leave the cell untouched instead.
                LogHelper.Info("ForceChangeFormula: Text cell could not be switched to General (" + ex.GetType().Name + "); skipping the re-entry to keep its formula live");
                LogHelper.Debug($"ForceChangeFormula: General switch refused: {ex}");
                return false;
            }
            try
            {
                cell.Formula = cell.Formula + " ";
            }
            finally
            {
                // The restore runs in finally so the text format comes back even if the formula
                // write throws.
                RestoreTextFormat(cell, originalFormat);
            }

            return true;
        }

        /// <summary>
        /// Put the TEXT format back after the formula re-entry. A string that looks like a
        /// number would otherwise be re-parsed by the cell under General format and come
        /// back as a number.
        /// </summary>
        private static void RestoreTextFormat(Range cell, string originalFormat)
        {
            try
            {
                cell.NumberFormat = originalFormat;
            }
            catch (Exception ex)
            {
                // The formula is re-entered either way; the cell is then only formatted General.
                LogHelper.Warn("ForceChangeFormula: Text format could not be restored (" + ex.GetType().Name +
                               "); the cell keeps a live formula but is formatted General");
                LogHelper.Debug($"ForceChangeFormula: Text format restore failed: {ex}");
            }
        }

        /// <summary>
        /// Get a list of formula if they exists in the range formula.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="formulaNames"></param>
        /// <returns></returns>
        public static FunctionExtractResultList TryGetFormulaAndTokens(this Range cell, IEnumerable<string> formulaNames)
        {
            var formula = new ExcelFormula(cell.Formula);
            var formulaTokens = formula.AllFunctionsByNames(formulaNames);
            if (!formulaTokens.IsNullOrEmpty())
            {
                return formulaTokens;
            }

            return null;
        }
        
        /// <summary>
        /// Get formula and tokens by formula name.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="formulaName"></param>
        /// <returns></returns>
        public static FunctionExtractResultList TryGetFormulaAndToken(this Range cell, string formulaName)
        {
            var formula = new ExcelFormula(cell.Formula);
            var formulaTokens = formula.AllFunctionsByName(formulaName);
            if (formulaTokens.IsNullOrEmpty())
            {
                return null;
            }

            return formulaTokens;
        }
        
        /// <summary>
        /// Replace all "$" chars in the range and return a "clean" address
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static string CleanAddress(this Range cell)
        {
            return cell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Replace("$", "");
        }

        /// <summary>
        /// Convert range to an array of addresses
        /// </summary>
        /// <param name="cells"></param>
        /// <returns></returns>
        public static List<string> GetAddressesArray(this Range cells)
        {
            try
            {
                var addresses = new List<string>();
                foreach (Range cell in cells)
                {
                    addresses.Add(cell.CleanAddress());
                }

                return addresses;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetAddressesArray));
            }

            return null;
        }

        /// <summary>
        /// Try to perform copy and paste values for a source range.
        /// </summary>
        /// <param name="range"></param>
        public static void TryCopyPasteRangeAsValues(this Range range)
        {
            try
            {
                LogHelper.Info($"CopyPasteRangeAsValues -> Copy.");
                range.Copy();
                LogHelper.Info($"CopyPasteRangeAsValues -> PasteSpecial.");
                range.PasteSpecial(XlPasteType.xlPasteValues, XlPasteSpecialOperation.xlPasteSpecialOperationNone);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("Copy-Paste -> CopyPasteRangeAsValues");
            }
        }

        /// <summary>
        /// Lock or unlock the range in a worksheet.
        /// NOTE: When locking you must call TryUnlockRange before this is done.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="locked"></param>
        /// <returns></returns>
        public static bool TryLock(this Range cell, bool locked)
        {
            try
            {
                if (cell == null)
                {
                    return false;
                }

                cell.Locked = locked;
                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"TryLock -> {locked}");
            }

            return false;
        }

        /// <summary>
        /// Try to get name of the range.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static string TryGetName(this Range cell)
        {
            try
            {
                // Reading Name on a cell without a name throws, so the throw is logged only at
                // debug level.
                if (cell?.Name == null)
                {
                    return null;
                }

                Name name = cell.Name;
                return name?.Name;
            }
            catch (Exception ex)
            {
                // Not raising an error here since its valid state of the cell will be failing often, we just want to know this happened if any issue occurred for other reasons.
                ex.LogExceptionDebug(nameof(TryGetName));
            }

            return null;
        }

        /// <summary>
        /// Try to set name of the range.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static bool TrySetName(this Range cell, string newName)
        {
            try
            {
                cell.Name = newName;
                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"TrySetName -> {newName}");
            }

            return false;
        }

        /// <summary>
        /// Removes a row from an Excel range.
        /// </summary>
        /// <param name="range">The range containing the row to be removed.</param>
        /// <param name="rowIndex">The index of the row to be removed.</param>
        public static void TryRemoveRow(this Range range, int rowIndex)
        {
            try
            {
                var row = range.TryGetRowAsRange(rowIndex);
                if (row == null)
                {
                    return;
                }

                row.TryDeleteRange();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("RemoveRow");
            }
        }

        /// <summary>
        /// Called after each grow step of AdjustRangeRows, return false to cancel.
        /// </summary>
        public delegate bool TickControl(int index);
        
        /// <summary>
        /// Adjust the size of this range to have newRowsCount rows.
        /// The function adds and removes rows to reach the desired count if needed,
        /// you should be careful for the tick parameter, it is called after each grow step
        /// and returning false from it cancels the adjustment.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="nameRange"></param>
        /// <param name="newRowsCount"></param>
        /// <param name="tick"></param>
        /// <param name="structuralFirstCol"></param>
        /// <param name="structuralLastCol"></param>
        /// <returns></returns>
        public static Range AdjustRangeRows(this Range range, string nameRange, int newRowsCount, TickControl tick = null,
                                            int structuralFirstCol = 0, int structuralLastCol = 0)
        {
            if (range.IsNullOrEmpty())
            {
                return null;
            }
            
            LogHelper.Info($"AdjustRangeRows -> Range rows={range.Rows.Count} new rows count={newRowsCount}.");
            try
            {
                var worksheet = range.Worksheet;
                // Anchor-row mode: the effective number of rows may be raised to keep the anchor row.
                bool anchorRowMode = DynamicRangeFeatureFlags.IsAnchorRowEnabled;
                // Anchor-row mode may raise the requested count to a higher effective count; every
                // add or delete below aims at maintainedRowCount, never at newRowsCount.
                int maintainedRowCount = AnchorRow.AnchorRowHelpers.ComputeEffectiveRows(newRowsCount, anchorRowMode);
                // A request below 2 rows in anchor-row mode always does extra work, even when the
                // row count already matches, so the early return below must not fire for it.
                bool anchorRowRetype = anchorRowMode && newRowsCount < 2;

                if (range.Rows.Count == maintainedRowCount && !anchorRowRetype)
                {
                    return range;
                }

                // Positive means shrink, negative means grow, zero means only the anchor clear may
                // be needed.
                int rowsToDelete = range.Rows.Count - maintainedRowCount;
                if (rowsToDelete > 0)
                {
                    var firstCell = range.FirstCell();
                    var lastCell = range.LastCell();
                    int cachedFirst = firstCell.Column;
                    int cachedLast = lastCell.Column;
                    // Structural columns only ever widen the block being deleted or inserted,
                    // never narrow it; a value of 0 means the range's own columns are used.
                    int firstCol = structuralFirstCol > 0 ? Math.Min(structuralFirstCol, cachedFirst) : cachedFirst;
                    int lastCol = structuralLastCol > 0 ? Math.Max(structuralLastCol, cachedLast) : cachedLast;

                    // Delete at the bottom and keep alignment with top.
                    int lastRowToDeleteIndex = lastCell.Row;
                    // Rows are removed from the bottom so the top row, and anything keyed to it,
                    // stays where it was. For example, with the last row 20 and 3 rows to delete,
                    // rows 18 to 20 are deleted.
                    int firstRowToDeleteIndex = lastRowToDeleteIndex - rowsToDelete + 1;
                    // This is computed before the delete from the cached first row. With the first
                    // row 10 and 2 maintained rows, the anchor is row 11.
                    int anchorRowIndex = anchorRowRetype ? firstCell.Row + maintainedRowCount - 1 : 0;
                    bool deleteSucceeded = worksheet
                        .TryCreateRange(firstRowToDeleteIndex, firstCol, lastRowToDeleteIndex, lastCol)
                        .TryDeleteRange(XlDeleteShiftDirection.xlShiftUp);
                    if (!deleteSucceeded)
                    {
                        LogHelper.Error($"AdjustRangeRows -> delete row failed!");
                    }

                    // The anchor row is cleared only after a successful delete, so a failed delete
                    // leaves the cells untouched.
                    if (deleteSucceeded && anchorRowRetype)
                    {
                        // The cached columns are used here because the range's own cells are gone
                        // after the shift-up delete.
                        ClearAnchorRow(worksheet, anchorRowIndex, cachedFirst, cachedLast);
                    }
                }
                else if (anchorRowRetype && rowsToDelete == 0)
                {
                    var firstCell = range.FirstCell();
                    var lastCell = range.LastCell();
                    var firstRow = range.Rows[1] as Range;
                    // Formulas only on the last row: the band is inverted, do not clear the buffer row.
                    if ((range.Rows[range.Rows.Count] as Range).HasAnyFormula() && !firstRow.HasAnyFormula())
                    {
                        LogHelper.Warn($"AdjustRangeRows -> inverted band (formulas on buffer row {lastCell.Row}); skipping buffer clear, heal pending");
                    }
                    else
                    {
                        // For example, with the first row 5 and 2 maintained rows, the anchor is
                        // row 6, the second row of the band.
                        int anchorRowIndex = firstCell.Row + maintainedRowCount - 1;
                        ClearAnchorRow(worksheet, anchorRowIndex, firstCell.Column, lastCell.Column);
                    }
                }

                var count = 0; // For the tick function.

                // Resize next rows to fix.
                bool result = true;

                // This path runs only when a single row must grow in anchor-row mode. It always
                // ends with a 2-row band, whatever the tick delegate would say.
                if (anchorRowRetype && rowsToDelete < 0 && range.Rows.Count == 1)
                {
                    // Single-row range in anchor-row mode: insert one row below it and grow to a 2-row band.
                    var firstCell = range.FirstCell();
                    var lastCell = range.LastCell();
                    int firstCol = structuralFirstCol > 0 ? Math.Min(structuralFirstCol, firstCell.Column) : firstCell.Column;
                    int lastCol = structuralLastCol > 0 ? Math.Max(structuralLastCol, lastCell.Column) : lastCell.Column;
                    result = worksheet
                        .TryCreateRange(lastCell.Row + 1, firstCol, lastCell.Row + 1, lastCol)
                        .TryInsertRow(DynamicRangeFeatureFlags.IsStackedBandFixEnabled);

                    if (result)
                    {
                        // The insert is below the range, so resizing from the same first row takes
                        // in the new row.
                        range = range.Resize[2, range.Columns.Count];
                        if (!string.IsNullOrWhiteSpace(nameRange) && !range.TrySetName(nameRange))
                        {
                            LogHelper.Error($"AdjustRangeRows -> anchor grow failed to re-apply name {nameRange}; name may span 1 row over a 2-row band");
                        }
                    }
                    else
                    {
                        LogHelper.Error($"AdjustRangeRows -> anchor buffer insert failed!");
                    }
                }
                else
                {
                    while (result && range.Rows.Count < maintainedRowCount)
                    {
                        count++;
                        // The range at most doubles on each step, so the growth is geometric. For
                        // example, growing from 1 to 10 rows adds 1, 2, 4 and then 2.
                        int rowsToAdd = Math.Min(range.Rows.Count, maintainedRowCount - range.Rows.Count);
                        var firstCell = range.FirstCell();
                        var lastCell = range.LastCell();
                        
                        int firstCol = structuralFirstCol > 0 ? Math.Min(structuralFirstCol, firstCell.Column) : firstCell.Column;
                        int lastCol = structuralLastCol > 0 ? Math.Max(structuralLastCol, lastCell.Column) : lastCell.Column;

                        // A single-row range with the stacked band fix inserts below the row instead of above it.
                        bool singleRow = range.Rows.Count == 1;
                        bool stackedBandGrow = singleRow && DynamicRangeFeatureFlags.IsStackedBandFixEnabled;
                        // Without the stacked band fix, rows go in at the last row, which pushes
                        // that row down. A single-row range then no longer covers its own original
                        // cells, so it is realigned below.
                        int insertRow = stackedBandGrow ? lastCell.Row + 1 : lastCell.Row;
                        result = worksheet
                            .TryCreateRange(insertRow, firstCol, insertRow + rowsToAdd - 1, lastCol)
                            .TryInsertRow(stackedBandGrow);

                        if (!result)
                        {
                            LogHelper.Error($"AdjustRangeRows -> insert row failed!");
                            break;
                        }

                        // Only a single-row range is rebuilt and renamed here. A multi-row range
                        // relies on Excel stretching it and its name over rows inserted inside it.
                        if (singleRow)
                        {
                            if (stackedBandGrow)
                            {
                                range = range.Resize[1 + rowsToAdd, range.Columns.Count];
                            }
                            else
                            {
                                // Make sure that resizing is done according to the actual 1st row, need to check if range spans at least 2 rows,
                                // otherwise the new is will not be row 1 will not be included in the range.
                                range = range.PrevRow();
                                range = range.Resize[1 + rowsToAdd, range.Columns.Count];
                            }

                            // The name is re-applied because Excel does not stretch a one-row name
                            // over rows inserted next to it.
                            if (!string.IsNullOrWhiteSpace(nameRange) && !range.TrySetName(nameRange))
                            {
                                LogHelper.Error($"AdjustRangeRows -> grow failed to re-apply name {nameRange}; name may span 1 row over a {1 + rowsToAdd}-row band");
                            }
                        }

                        // A tick of false returns null even though rows were already inserted; the
                        // sheet is left partly grown.
                        if (tick != null && !tick(count))
                        {
                            return null; // Cancel was requested
                        }
                    }
                }

                // Final pass: in anchor-row mode, clear the anchor row of the grown range.
                if (anchorRowRetype && rowsToDelete < 0 && result && range.Rows.Count >= 2)
                {
                    var firstCell = range.FirstCell();
                    var lastCell = range.LastCell();
                    int anchorRowIndex = firstCell.Row + maintainedRowCount - 1;
                    ClearAnchorRow(worksheet, anchorRowIndex, firstCell.Column, lastCell.Column);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(AdjustRangeRows));
            }

            // On an exception, the range as it stood at that moment is returned, which may be
            // partly resized, not null.
            return range;
        }

        /// <summary>
        /// Clear cells in the (1-based) anchor row, columns colStart..colEnd inclusive.
        /// A failure is only logged, the range resize has already been committed.
        /// </summary>
        private static void ClearAnchorRow(Worksheet worksheet, int anchorRowIndex, int colStart, int colEnd)
        {
            // This is declared outside the try block so the catch can still report the address
            // when ClearContents is the call that failed.
            Range anchorRow = null;
            try
            {
                anchorRow = worksheet.Range[worksheet.Cells[anchorRowIndex, colStart], worksheet.Cells[anchorRowIndex, colEnd]];
                anchorRow?.ClearContents();
            }
            catch (Exception ex)
            {
                string anchorAddress = anchorRow != null ? anchorRow.TryGetAddress() : null;
                if (anchorAddress == null)
                {
                    anchorAddress = $"row={anchorRowIndex}, cols={colStart}-{colEnd}";
                }

                LogHelper.Warn($"AdjustRangeRows -> anchor-clear failed at {anchorAddress}: {ex.Message}. Likely cause: protected sheet without unprotect bracket. Anchor cell may retain stale data which can contaminate external SUM formulas. See DR-42218.");
            }
        }

        /// <summary>
        /// Delete a block of rows (emptied), using the range FirstCell.Offset[rowDeletionOffset] to identify the block.
        /// </summary>
        public static bool DeleteBlockOfRows(this Range range, int rowDeletionOffsetFrom, int rowDeletionOffsetTo = -1)
        {
            // The default end offset of -1 is always rejected, so the caller must pass both
            // offsets. The offsets are inclusive and 0-based from the first row.
            if (rowDeletionOffsetFrom < 0 || rowDeletionOffsetTo < rowDeletionOffsetFrom)
            {
                return false;
            }
            
            try
            {
                var firstCell = range.FirstCell();
                var lastCell = range.LastCell();
                var firstCol = firstCell.Column;
                var lastCol = lastCell.Column;
                var firstRow = firstCell.Row + rowDeletionOffsetFrom;
                var lastRow = firstCell.Row + rowDeletionOffsetTo;

                var ws = range.Worksheet;
                return ws
                    .TryCreateRange(firstRow, firstCol, lastRow, lastCol)
                    .TryDeleteRange();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{nameof(DeleteBlockOfRows)} - Failed!");
                return false;
            }
        }

        /// <summary>
        /// Expend a range with a single row from above, needed in special cases.
        /// Only workds on a range of two rows (at least).
        /// </summary>
        /// <param name="range"></param>
        /// <param name="nameRange"></param>
        /// <param name="forceExpend"></param>
        public static Range ExpendSingleRowNameRangeWithPreviousRow(this Range range, string nameRange, bool forceExpend = false)
        {
            // A non-short-circuit OR is used, so both sides are evaluated. forceExpend grows a
            // range of any height upward by one row.
            if (range.Rows.Count == 1 | forceExpend)
            {
                var rows = range.Rows.Count;
                // PrevRow fails on row 1, where Offset[-1,0] throws. It then returns null, and the
                // Resize that follows throws.
                range = range.PrevRow();
                range = range.Resize[rows + 1, range.Columns.Count];
                range.TrySetName(nameRange);
            }

            return range;
        }

        /// <summary>
        /// Gets the last row of the range as a single row of the range columns,
        /// do not delete rows of this copied range because they belong to the original one.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range TryGetLastRowAsRange(this Range range)
        {
            try
            {
                return range.IsNullOrEmpty() ? null : range.TryGetRowAsRange(range.Rows.Count);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("TryGetLasRowAsRange");
            }

            return null;
        }

        /// <summary>
        /// Gets row with the specified index as a single row of the range columns,
        /// do not delete rows of this copied range because they belong to the original one.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static Range TryGetRowAsRange(this Range range, int index)
        {
            try
            {
                return range.IsNullOrEmpty() ? null : range.Rows[index] as Range;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("TryGetLasRowAsRange");
            }

            return null;
        }

        /// <summary>
        /// Gets the first row of the range as a single row of the range columns,
        /// do not delete rows of this copied range because they belong to the original one.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static Range TryGetFirstRowAsRange(this Range range)
        {
            try
            {

                return range.IsNullOrEmpty() ? null : range.Rows[1] as Range;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("TryGetLasRowAsRange");
            }

            return null;
        }

        public static bool TryDeleteRange(
            this Range range, 
            XlDeleteShiftDirection xlDeleteShiftDirection = XlDeleteShiftDirection.xlShiftUp)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }
                
                range.Delete(xlDeleteShiftDirection);
                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryDeleteRange));
            }

            return false;
        }

        /// <summary>
        /// Insert a row in Excel.
        /// formatFromAbove: false (default) makes the new row take its format from below,
        /// true makes it take its format from the row above.
        /// </summary>
        public static bool TryInsertRow(this Range range, bool formatFromAbove = false)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }
                
                // Shift down is always used. The format origin follows the flag.
                range.Insert(
                    XlInsertShiftDirection.xlShiftDown,
                    formatFromAbove ? XlInsertFormatOrigin.xlFormatFromLeftOrAbove : XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                return true;
            }
            catch (Exception ex)
            {
                string worksheetName = null;
                int rowNumber = -1;
                // Reading the sheet name and row is done in its own try block, so a broken COM
                // object cannot hide the first error.
                try
                {
                    worksheetName = range?.Worksheet?.Name;
                    rowNumber = range?.Row ?? -1;
                }
                catch
                {
                    // If Excel already failed, do not mask the original insert exception with
                    // a second failure from this defensive diagnostic enrichment.
                }

                var workbookInfo = !worksheetName.IsNullOrWhiteSpace() && rowNumber > 0
                    ? $" - above row number {rowNumber}, worksheet = {worksheetName}"
                    : null;
                ex.LogExceptionError($"{nameof(RangeExtensions)}.{nameof(TryInsertRow)}{workbookInfo}");
            }

            return false;
        }
        
        /// <summary>
        /// Insert a column in Excel.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool TryInsertColumn(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }
                
                range.Insert(XlInsertShiftDirection.xlShiftToRight, XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryInsertColumn));
            }

            return false;
        }

        /// <summary>
        /// Apply fill down based on last row formatting to the range.
        /// onlyFormulas - true to copy formulas only, false to copies all formatting.
        /// </summary>
        public static void ApplyLastRowFormattingToRange(this Range range, bool onlyFormulas = false, bool clearContentForNonFilledColumns = false)
        {
            if (range.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                if (range.Rows.Count == 1)
                {
                    return;
                }

                range.TryGetLastRowAsRange().AutoFill(range, onlyFormulas, clearContentForNonFilledColumns);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(ApplyLastRowFormattingToRange));
            }
        }

        public static void ApplyFirstRowFormattingToRange(this Range range, bool onlyFormulas = false, bool clearContentForNonFilledColumns = false)
        {
            if (range.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                if (range.Rows.Count == 1)
                {
                    return;
                }

                range.TryGetFirstRowAsRange().AutoFill(range, onlyFormulas, clearContentForNonFilledColumns);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(ApplyLastRowFormattingToRange));
            }
        }

        public static void AutoFill(this Range rowRange, Range destinationRange, bool onlyFormulas, bool clearContentForNonFilledColumns)
        {
            try
            {
                if (onlyFormulas)
                {
                    rowRange.AutoFillFormulasBatched(destinationRange, clearContentForNonFilledColumns);
                }
                else
                {
                    // The legacy fill flag keeps the default fill, otherwise the row is copied.
                    XlAutoFillType autoFillType = DynamicRangeFeatureFlags.IsRedrawLegacyFillEnabled
                        ? XlAutoFillType.xlFillDefault
                        : XlAutoFillType.xlFillCopy;
                    rowRange.AutoFill(destinationRange, autoFillType);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{nameof(AutoFill)}, {nameof(onlyFormulas)} = {onlyFormulas}");
            }
        }

        public static void AutoFillFormulas(this Range rowRange, Range destinationRange, bool clearContentForNonFilledColumns)
        {
            try
            {
                var rowCols = rowRange.Columns.Count;
                var rowRangeCols = destinationRange.Columns.Count;
                if (rowCols != rowRangeCols)
                {
                    LogHelper.Error($"{nameof(AutoFillFormulas)} - num of columns for row = {rowCols} is different from num of columns for range = {rowRangeCols}");
                    return;
                }

                if (rowRange.Rows.Count > 1)
                {
                    LogHelper.Error($"{nameof(AutoFillFormulas)} - rowRange has more than one row = {rowRange.Rows.Count}");
                    return;
                }

                var firstCellIndex = 0;
                foreach (Range cell in rowRange.Cells)
                {
                    try
                    {
						Range destinationCell = null;
						var itemIndex = firstCellIndex + 1;
						// Columns[n] is 1-based, so the 0-based loop counter is shifted up by one.
						if (itemIndex >= 1 && itemIndex <= destinationRange.Columns.Count)
						{
							destinationCell = destinationRange.Columns[itemIndex] as Range;
						}
                        if (destinationCell != null)
                        {
                            if (!cell.HasFormulaValue() && clearContentForNonFilledColumns)
                            {
                                destinationCell.ClearContents();
                            }

                            cell.AutoFill(destinationCell, XlAutoFillType.xlFillDefault);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionError($"{nameof(AutoFillFormulas)} - Could bot auto fill for cell = {cell?.TryGetAddress()}");
                    }
                    finally
                    {
                        // The counter advances in finally, so a failure in one cell does not shift
                        // the later cells onto the wrong destination column.
                        ++firstCellIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(AutoFillFormulas));
            }
        }
        
        /// <summary>
        /// Batched version of AutoFillFormulas for better performance.
        /// Uses a single AutoFill operation and batches ClearContents calls.
        /// </summary>
        public static void AutoFillFormulasBatched(this Range rowRange, Range destinationRange, bool clearContentForNonFilledColumns)
        {
            try
            {
                var rowCols = rowRange.Columns.Count;
                var rowRangeCols = destinationRange.Columns.Count;
                if (rowCols != rowRangeCols)
                {
                    LogHelper.Error($"{nameof(AutoFillFormulasBatched)} - num of columns for row = {rowCols} is different from num of columns for range = {rowRangeCols}");
                    return;
                }

                if (rowRange.Rows.Count > 1)
                {
                    LogHelper.Error($"{nameof(AutoFillFormulasBatched)} - rowRange has more than one row = {rowRange.Rows.Count}");
                    return;
                }

                // Pre-compute which cells in the first row have formulas (for ClearContents)
                var colCount = rowCols;
                var hasFormulaInFirstRow = new bool[colCount];
                
                // Single pass to check formulas in the first (source) row
                CreateHasFormulaArray(rowRange, hasFormulaInFirstRow);

                // Perform single bulk AutoFill operation (much faster than cell-by-cell)
                rowRange.AutoFill(destinationRange, XlAutoFillType.xlFillDefault);

                // Handle ClearContents in batched manner if needed
                if (clearContentForNonFilledColumns)
                {
                    // Clearing runs after the fill, so columns without a formula in the source row
                    // lose the values the fill just copied into them.
                    ClearContentForEmptyColumns(destinationRange, colCount, hasFormulaInFirstRow);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(AutoFillFormulasBatched));
                // Fallback to original implementation if batched version fails
                rowRange.AutoFillFormulas(destinationRange, clearContentForNonFilledColumns);
            }
        }
        
        /// <summary>
        /// Pre-computes which cells in the first row have formulas (for ClearContents)
        /// </summary>
        private static void CreateHasFormulaArray(
            Range rowRange,
            bool[] hasFormulaInFirstRow)
        {
            var firstCellIndex = 0;
            foreach (Range cell in rowRange.Cells)
            {
                try
                {
                    hasFormulaInFirstRow[firstCellIndex] = cell.HasFormulaValue();
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError(nameof(AutoFillFormulasBatched) + " - Failed to check HasFormulaValue for cell = " + cell?.TryGetAddress());
                    hasFormulaInFirstRow[firstCellIndex] = false;
                }
                finally
                {
                    ++firstCellIndex;
                }
            }
        }
        
        /// <summary>
        /// Clears content for columns that don't have formulas in the source row
        /// </summary>
        private static void ClearContentForEmptyColumns(
            Range destinationRange,
            int colCount,
            bool[] hasFormulaInFirstRow)
        {
            for (int i = 0; i < colCount; i++)
            {
                if (!hasFormulaInFirstRow[i])
                {
                    try
                    {
                        // Clear the corresponding column in destination
                        ((Range)destinationRange.Columns[i + 1]).ClearContents();
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionError($"{nameof(AutoFillFormulasBatched)} - Failed to ClearContents for column index {i + 1}");
                    }
                }
            }
        }

        public static void ApplyFirstRowFormulasOnlyFormattingToRange(this Range range)
        {
            if (range.IsNullOrEmpty())
            {
                return;
            }
            
            try
            {
                if (range.Rows.Count == 1)
                {
                    return;
                }
                
                range.TryGetFirstRowAsRange().ApplyRowFormattingToRange(range);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(ApplyLastRowFormattingToRange));
            }
        }

        /// <summary>
        /// Apply row formatting to the given range for each cell that contains a formula.
        /// </summary>
        public static void ApplyRowFormattingToRange(this Range row, Range range)
        {
            for (int column = 1; column <= row.Columns.Count; column++)
            {
                Range lastRowCell = row.Columns[column];
                Range cell = range.Columns[column];
                if (lastRowCell.HasFormulaValue())
                {
                    // Only cells holding a formula are filled; every other cell in the target is
                    // left as it was.
                    lastRowCell.AutoFill(cell);
                }
            }
        }
        
        /// <summary>
        /// Copy-Paste row formatting from the source row to the target range for each cell that contains a formula.
        /// </summary>
        public static void CopyRowFormattingToRange(this Range row, Range range)
        {
            for (int column = 1; column <= row.Columns.Count; column++)
            {
                Range lastRowCell = row.Columns[column];
                Range cell = range.Columns[column];
                if (lastRowCell.HasFormulaValue())
                {
                    lastRowCell.Copy(cell);
                }
            }
        }
        
        /// <summary>
        /// Clear cell contents according to its content (if it has a function - leave it).
        /// </summary>
        /// <param name="range"></param>
        public static void ClearNonFormulaContentFormRange(this Range range)
        {
            for (int rowIndex = 1; rowIndex <= range.Rows.Count; rowIndex++)
            {
                for (int columnIndex = 1; columnIndex <= range.Columns.Count; columnIndex++)
                {
                    var cell = range[rowIndex, columnIndex] as Range;
                    if (!cell.HasFormulaValue())
                    {
                        cell.ClearContents();
                    }
                }
            }
        }

        public static void TrySelect(this Range range)
        {
            if (range.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                range.TryGetParentSheet()?.Select();
                range.Select();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySelect));
            }
        }

        public static Range TryApplyNameToRange(this Range range, Application app, string name)
        {
            if (range.IsNullOrEmpty())
            {
                return range;
            }
            
            try
            {
                var namedRange = app.GetNamedRange(name);
                if (namedRange != null)
                {
                    // An existing name is re-pointed at the range. A new name is created only when
                    // none is found.
                    namedRange.RefersTo = range;
                }
                else if(range != null)
                {
                    range.TrySetName(name);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySelect));
            }

            return range;
        }
        
        public static bool IsSameRange(this Range range, Range range2)
        {
            if (range.IsNullOrEmpty() || range2.IsNullOrEmpty())
            {
                return false;
            }
            
            bool same = false;
            try
            {
                // The addresses are compared without the sheet, so the parent sheet names are
                // compared too.
                if (range.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing].Equals(range2.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]) &&
                    range.TryGetParentSheetName().Equals(range2.TryGetParentSheetName()))
                {
                    same = true;
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(IsSameRange));
            }

            return same;
        }

        /// <summary>
        /// Ungroup a range of columns.
        /// </summary>
        /// <param name="range"></param>
        /// <param name="recursive">If True grouping will continue until all columns are ungrouped.</param>
        /// <returns></returns>
        public static bool UngroupColumns(this Range range, bool recursive)
        {
            try
            {
                var firstCell = range.FirstCell();
                var lastCell = range.LastCell();

                var firstCellColumn = firstCell.Column;
                var lastCellColumn = lastCell.Column;

                var ungroup = !range.IsAnyColumnGrouped();
                if (ungroup)
                {
                    return true;
                }

                var ret = range.Worksheet.UngroupColumns(firstCellColumn, lastCellColumn);
                if (!recursive)
                {
                    return ret;
                }
                
                ungroup = !range.IsAnyColumnGrouped();
                // Ungrouping removes one outline level per call, so this repeats until no level is
                // left or a call fails.
                while (ret && !ungroup)
                {
                    ret = range.Worksheet.UngroupColumns(firstCellColumn, lastCellColumn);
                    ungroup = !range.IsAnyColumnGrouped();
                }

                return ret;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"UngroupColumns for range Failed!");
                return false;
            }
        }

        /// <summary>
        /// Check if any of the columns of the range is grouped.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool IsAnyColumnGrouped(this Range range)
        {
            try
            {
                var firstCell = range.FirstCell();
                var lastCell = range.LastCell();

                return range.Worksheet.IsAnyColumnGrouped(firstCell.Column, lastCell.Column);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"IsAnyColumnGrouped for range Failed!");
                return false;
            }
        }

        /// <summary>
        /// Gets a list of strings.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static List<string> GetAllCellsStringValues(this Range range)
        {
            var values = new List<string>();
            try
            {
                foreach (Range cell in range)
                {
                    values.Add(cell.StringValue());
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("GetAllCellsValues");
            }

            return values;
        }

        /// <summary>
        /// Try to lock a range (empty + and empty column to the right).
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool TryLockRange(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }

                // This is the row just below the range's last row, kept at the range's columns.
                var emptyRange = range.GetLastRow().GetRowOffset(1);
                if (!emptyRange.IsRangeArrayFormula())
                {
                    // Inserting the entire row pushes the probed cells down one row, so stepping
                    // back one row targets the freshly inserted blank row.
                    emptyRange.EntireRow.TryInsertRow();
                    emptyRange = emptyRange.GetRowOffset(-1);
                    // A blank-string array formula on a hidden row, plus one on a hidden column,
                    // marks the range as locked. IsRangeArrayFormula detects this marker, so the
                    // lock is not added twice.
                    emptyRange.FormulaArray = "=\"\"";
                    emptyRange.EntireRow.Hidden = true;
                }

                var emptyColumn = range.GetLastColumn().GetColumnOffset(1);
                if (!emptyColumn.IsRangeArrayFormula())
                {
                    emptyColumn.EntireColumn.TryInsertColumn();
                    emptyColumn = emptyColumn.GetColumnOffset(-1);
                    emptyColumn.FormulaArray = "=\"\"";
                    emptyColumn.EntireColumn.Hidden = true;
                }

                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryLockRange));
            }

            return false;
        }

        /// <summary>
        /// Try to unlock a range (empty + and empty column to the right).
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool TryUnlockRange(this Range range)
        {
            try
            {
                if (range == null)
                {
                    return false;
                }

                var emptyRange = range.GetLastRow().GetRowOffset(1);
                // This undoes TryLockRange by clearing the marker array formula, unhiding, and
                // deleting the row. Rows are removed before columns, in the reverse order of
                // TryLockRange.
                if (emptyRange.IsRangeArrayFormula())
                {
                    emptyRange.FormulaArray = null;
                    emptyRange.EntireRow.Hidden = false;
                    emptyRange.EntireRow.Delete();
                }

                var emptyColumn = range.GetLastColumn().GetColumnOffset(1);
                if (emptyColumn.IsRangeArrayFormula())
                {
                    emptyColumn.FormulaArray = null;
                    emptyColumn.EntireColumn.Hidden = false;
                    emptyColumn.EntireColumn.Delete();
                }

                return true;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryUnlockRange));
            }

            return false;
        }

        /// <summary>
        /// Check if a range is a array formula "=""".
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static bool IsRangeArrayFormula(this Range range)
        {
            try
            {
                // The text comparison must match exactly the marker written by TryLockRange.
                return range?.FormulaArray?.ToString() == "=\"\"";
            }
            catch
            {
            }
            
            return false;
        }

        public static Range ColumnIntersectionWithRange(this Range range, Application app, string column)
        {
            try
            {
                var selectRange = range.Worksheet.Columns[column];
                return app.Intersect(range, selectRange);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(ColumnIntersectionWithRange));
                return null;
            }
        }

        /// <summary>
        /// Return the cell column string, e.g. for B1:C2, the function will return "B".
        /// If range is empty, return empty string.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public static string GetFirstColumnLetter(this Range range)
        {
            if (range == null)
            {
                return string.Empty;
            }

            try
            {
                // The address uses a relative column without a dollar sign, so the first run of
                // capital letters is the column.
                string address = range.Cells[1, 1].Address[true, false]; // Convert first cell in the Range to A1 style, e.g. B1
                string pattern = "[A-Z]+"; // Define the pattern for A1 style with column letters
                Match m = Regex.Match(address, pattern);
                return m.Success ? m.Value : string.Empty; //extract column letters
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{nameof(GetFirstColumnLetter)}");
                return string.Empty;
            }
        }

    }
}
