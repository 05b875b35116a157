namespace AddinInterfaces.ExcelWrappers
{
    public interface IAppContext
    {
        /// <summary>
        /// Returns an IArea wrapper rather than an interop range, so callers stay off COM types.
        /// </summary>
        IArea GetNamedRange(string name);
        /// <summary>
        /// Apply or remove sheet protection on the worksheet that contains
        /// <paramref name="anyRange"/> without touching the workbook window
        /// state (active sheet, current selection).
        /// </summary>
        void ProtectSheet(IArea anyRange, bool protect);
    }

    /// <summary>
    /// A rectangular block of cells on a single worksheet.
    /// </summary>
    public interface IArea
    {
        /// <summary>
        /// RowCount and ColumnCount give the block's size for GetCell's row and column indexes.
        /// </summary>
        int RowCount { get; }
        int ColumnCount { get; }
        ICell GetCell(int rowIndex, int colIndex);
        IColumnRange GetColumn(int colIndex);
        /// <summary>
        /// Equivalent of <c>Excel.Range.Offset(rowOffset, colOffset).Resize(rows, cols)</c>.
        /// </summary>
        IArea Offset(int rowOffset, int colOffset, int rows, int cols);
        string Address { get; }
    }

    public interface ICell
    {
        object Value2 { get; set; }
        string FormulaR1C1 { get; set; }
        string NumberFormat { get; set; }
        /// <summary>True when HasFormula returns a boolean true (single-cell formula).</summary>
        bool HasFormulaValue();
        void ClearContents();
    }

    public interface IColumnRange
    {
        int RowCount { get; }
        ICell GetCell(int rowIndex);
        IColumnRange Offset(int rowOffset, int rowCount);
        /// <summary>
        /// textFormat and restoreFormat are two separate number formats passed alongside the
        /// values.
        /// </summary>
        void SetValues(object[,] values, string textFormat, string restoreFormat);
        void SetFormulas(object[,] formulas);
        void ClearContents();
    }
}
