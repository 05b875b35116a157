using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.ExcelWrappers
{
    /// <summary>
    /// Represents an area (range) in an Excel worksheet.
    /// </summary>
    public class ExcelArea : IArea
    {
        private readonly Excel.Range _area;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelArea"/> class.
        /// </summary>
        /// <param name="area">The Excel range.</param>
        public ExcelArea(Excel.Range area)
        {
            _area = area ?? throw new ArgumentNullException(nameof(area));
        }

        /// <summary>
        /// Gets the number of rows in the area.
        /// </summary>
        public int RowCount => _area.Rows.Count;

        /// <summary>
        /// Gets the number of columns in the area.
        /// </summary>
        public int ColumnCount => _area.Columns.Count;

        /// <summary>
        /// Gets the cell at the specified row and column index (0-based, relative to area).
        /// </summary>
        /// <param name="rowIndex">The zero-based row index.</param>
        /// <param name="colIndex">The zero-based column index.</param>
        /// <returns>A <see cref="ICell"/> representing the cell.</returns>
        public ICell GetCell(int rowIndex, int colIndex)
        {
            // Indexes are checked against the area's size, since Excel would return a cell outside
            // the area instead of failing.
            if (rowIndex < 0 || rowIndex >= RowCount)
            {
                throw new ArgumentOutOfRangeException(nameof(rowIndex));
            }
            if (colIndex < 0 || colIndex >= ColumnCount)
            {
                throw new ArgumentOutOfRangeException(nameof(colIndex));
            }

            // Excel Cells use 1-based indexing
            var cell = _area.Cells[rowIndex + 1, colIndex + 1] as Excel.Range;
            return new ExcelCell(cell);
        }

        /// <summary>
        /// Gets a column range from this area.
        /// </summary>
        /// <param name="colIndex">The zero-based column index.</param>
        /// <returns>An <see cref="IColumnRange"/> representing the column.</returns>
        public IColumnRange GetColumn(int colIndex)
        {
            if (colIndex < 0 || colIndex >= ColumnCount)
            {
                throw new ArgumentOutOfRangeException(nameof(colIndex));
            }

            // Excel Columns use 1-based indexing
            var columnRange = _area.Columns[colIndex + 1] as Excel.Range;
            return new ExcelColumnRange(columnRange);
        }

        /// <summary>
        /// Offsets the area and resizes it.
        /// </summary>
        /// <param name="rowOffset">The row offset.</param>
        /// <param name="colOffset">The column offset.</param>
        /// <param name="rows">The new number of rows.</param>
        /// <param name="cols">The new number of columns.</param>
        /// <returns>A new <see cref="IArea"/> representing the offset and resized area.</returns>
        public IArea Offset(int rowOffset, int colOffset, int rows, int cols)
        {
            // The offset is from the area's top-left corner; rows and cols then set the final
            // size, and both must be at least 1 for Excel to accept them.
            var offsetRange = _area.Offset[rowOffset, colOffset].Resize[rows, cols];
            return new ExcelArea(offsetRange);
        }

        /// <summary>
        /// Gets the address of the area.
        /// </summary>
        public string Address => _area.Address[ReferenceStyle: Excel.XlReferenceStyle.xlA1];

        /// <summary>
        /// Gets the underlying Excel Range.
        /// </summary>
        internal Excel.Range InnerRange => _area;
    }
}
