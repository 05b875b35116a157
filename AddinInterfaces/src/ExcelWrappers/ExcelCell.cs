using System;
using Excel = Microsoft.Office.Interop.Excel;
using ExcelExtensions;

namespace AddinInterfaces.ExcelWrappers
{
    /// <summary>
    /// Represents a cell in an Excel worksheet.
    /// </summary>
    public class ExcelCell : ICell
    {
        private readonly Excel.Range _inner;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelCell"/> class.
        /// </summary>
        /// <param name="inner">The Excel range representing the cell.</param>
        public ExcelCell(Excel.Range inner)
        {
            _inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        /// <summary>
        /// Gets or sets the value (Value2) of the cell.
        /// </summary>
        public object Value2
        {
            // Value2 gives raw values with no Currency or Date conversion.
            get => _inner.Value2;
            set => _inner.Value2 = value;
        }

        /// <summary>
        /// Gets or sets the formula in R1C1 notation.
        /// </summary>
        public string FormulaR1C1
        {
            // Null is kept as null rather than turned into an empty string.
            get => _inner.FormulaR1C1?.ToString();
            set => _inner.FormulaR1C1 = value;
        }

        /// <summary>
        /// Gets or sets the number format of the cell.
        /// </summary>
        public string NumberFormat
        {
            get => _inner.NumberFormat?.ToString();
            set => _inner.NumberFormat = value;
        }

        /// <summary>
        /// Checks whether the cell has a formula.
        /// </summary>
        /// <returns>True if the cell has a formula; otherwise, false.</returns>
        public bool HasFormulaValue()
        {
          // The check is delegated to the ExcelExtensions helper of the same name.
          return  _inner.HasFormulaValue();
        }

        /// <summary>
        /// Clears the contents of the cell.
        /// </summary>
        public void ClearContents()
        {
            _inner.ClearContents();
        }

        /// <summary>
        /// Gets the underlying Excel Range.
        /// </summary>
        internal Excel.Range InnerRange => _inner;
    }
}
