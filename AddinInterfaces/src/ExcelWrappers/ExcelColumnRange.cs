using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.ExcelWrappers
{
    /// <summary>
    /// Represents a single column range in an Excel worksheet.
    /// </summary>
    public class ExcelColumnRange : IColumnRange
    {
        private readonly Excel.Range _columnRange;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelColumnRange"/> class.
        /// </summary>
        /// <param name="columnRange">The Excel range representing the column.</param>
        public ExcelColumnRange(Excel.Range columnRange)
        {
            _columnRange = columnRange ?? throw new ArgumentNullException(nameof(columnRange));
        }

        /// <summary>
        /// Gets the number of rows in the column.
        /// </summary>
        public int RowCount => _columnRange.Rows.Count;

        /// <summary>
        /// Gets the cell at the specified row index (0-based, relative to column).
        /// </summary>
        /// <param name="rowIndex">The zero-based row index.</param>
        /// <returns>A <see cref="ICell"/> representing the cell.</returns>
        public ICell GetCell(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= RowCount)
            {
                throw new ArgumentOutOfRangeException(nameof(rowIndex));
            }

            // Excel Cells use 1-based indexing
            var cell = _columnRange.Cells[rowIndex + 1, 1] as Excel.Range;
            return new ExcelCell(cell);
        }

        /// <summary>
        /// Offsets the column range.
        /// </summary>
        /// <param name="rowOffset">The row offset.</param>
        /// <param name="rowCount">The number of rows in the new range.</param>
        /// <returns>A new <see cref="IColumnRange"/> representing the offset range.</returns>
        public IColumnRange Offset(int rowOffset, int rowCount)
        {
            // The result stays one column wide; rowOffset is counted from the column's top cell.
            var offsetRange = _columnRange.Offset[rowOffset, 0].Resize[rowCount, 1];
            return new ExcelColumnRange(offsetRange);
        }

        /// <summary>
        /// Sets values for the column range.
        /// </summary>
        /// <param name="values">The values to set (2D array).</param>
        /// <param name="textFormat">Text format to apply.</param>
        /// <param name="restoreFormat">Format to restore after setting values.</param>
        public void SetValues(object[,] values, string textFormat, string restoreFormat)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // An empty textFormat or restoreFormat falls back to the format read before writing.
            var originalFormat = _columnRange.NumberFormat;
            object textFormatValue = string.IsNullOrEmpty(textFormat) ? originalFormat : textFormat;
            object restoreFormatValue = string.IsNullOrEmpty(restoreFormat) ? originalFormat : restoreFormat;

            // Ensure text formatting is applied before assigning string values
            _columnRange.NumberFormat = textFormatValue;
            _columnRange.Value2 = values;
            _columnRange.NumberFormat = restoreFormatValue;
        }

        /// <summary>
        /// Sets R1C1 formulas for the column range.
        /// </summary>
        /// <param name="formulas">The formulas to set (2D array in R1C1 notation).</param>
        public void SetFormulas(object[,] formulas)
        {
            if (formulas == null)
            {
                throw new ArgumentNullException(nameof(formulas));
            }
            // The array shape is expected to match the column range, one row per cell and one
            // column.
            _columnRange.FormulaR1C1 = formulas;
        }

        /// <summary>
        /// Clears the contents of the column range.
        /// </summary>
        public void ClearContents()
        {
            _columnRange.ClearContents();
        }

        /// <summary>
        /// Gets the underlying Excel Range.
        /// </summary>
        internal Excel.Range InnerRange => _columnRange;
    }
}
