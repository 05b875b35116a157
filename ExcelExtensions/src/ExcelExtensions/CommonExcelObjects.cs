using Range = Microsoft.Office.Interop.Excel.Range;

namespace ExcelExtensions
{
    /// <summary>
    /// Defines the types of Excel objects that can be selected by the client.
    /// </summary>
    public enum AllowedSelectedObjects
    {
        /// <summary>
        /// Explicit values; these numbers may be stored or passed across boundaries, so keep them
        /// stable.
        /// </summary>
        Range = 0,
        Chart = 1,
        All = 2,
        None = 3
    }

    /// <summary>
    /// Delegate for validating cell selections.
    /// </summary>
    /// <param name="range">The selected range.</param>
    /// <param name="errMsg">Output error message if validation fails.</param>
    /// <returns>True if selection is valid, false otherwise.</returns>
    public delegate bool CellsSelectionValidator(Range range, ref string errMsg);

    /// <summary>
    /// Provides progress reporting for workbook operations.
    /// </summary>
    public static class CommonExcelObjects
    {
        /// <summary>
        /// Delegate for progress reporting callbacks.
        /// </summary>
        /// <param name="name">Name of the current operation.</param>
        /// <param name="idx">Current progress index.</param>
        public delegate void ProgressTick(string name, int idx);
    }

    /// <summary>
    /// Common interface for Excel selectable objects (ranges and charts).
    /// </summary>
    public interface ISelectedObject
    {
        /// <summary>
        /// Gets the name of the selected object.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the type of the selected object (Range or Chart).
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Renames the object.
        /// </summary>
        /// <param name="newName">The new name for the object.</param>
        /// <returns>True if rename succeeds, false otherwise.</returns>
        bool Rename(string newName);

        /// <summary>
        /// Gets the Excel address of the object.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Selects the object in Excel.
        /// </summary>
        void Select();
    }

    /// <summary>
    /// Delegate for selection change events.
    /// </summary>
    /// <param name="address">The Excel address of the selected object.</param>
    /// <param name="typeName">The type of the selected object.</param>
    /// <param name="errMsg">Error message if selection is invalid.</param>
    /// <param name="filePath">Path of the workbook containing the selection.</param>
    public delegate void OnSelectionChange(string address, string typeName, string errMsg, string filePath);
}
