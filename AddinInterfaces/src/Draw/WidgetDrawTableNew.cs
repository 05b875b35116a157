/*
 * Renders a widget's table data into an Excel ListObject that can hold the widget's managed
 * columns followed by user-added custom columns. The header pass (DrawHeader) removes stale
 * columns, then adds or renames one column per ordered field and tags each header cell with the
 * field's named range. It then moves the columns into field order and sets _numberOfManagedCols
 * and _totalCols, which the data methods read. Draw then takes either the empty-table path or the
 * data path. The data path fills a static object buffer and writes it to the managed columns in
 * one assignment, saving and reapplying the table's filters, sort and totals row around the write.
 * _table and _pivotCell are shared, and each pass reassigns them as the table is rebuilt, resized
 * or shifted.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Interfaces.NameRanges;
using AddinInterfaces.Models;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace AddinInterfaces.Draw
{
    public class WidgetDrawTableNew : WidgetDrawTableBase
    {
        /// <summary>
        /// Copied from csf.ReturnEmptyData; when true, DrawTableWithData writes 0 in place of every
        /// non-pivot value.
        /// </summary>
        private readonly bool _drawZeros;

        public WidgetDrawTableNew(IUIContext ui, ICustomFunctions csf, IRunningAppContextArgs contextArgs, IAddinTasks tasks, IDataStorage storage, INameRangesManager NameRangesManager, bool newFormula) : base(ui, csf, contextArgs, tasks, storage, NameRangesManager, newFormula)
        {
            _drawZeros = csf.ReturnEmptyData;
            LogHelper.Info($"Current Culture for render table {Thread.CurrentThread.CurrentCulture.DisplayName}");
        }

        /// <summary>
        /// Starts at 100 rows by 20 columns and is replaced through GetOrResize whenever a draw
        /// needs more rows or columns.
        /// </summary>
        private static object[,] _staticBufferArray = new object[100, 20];

        /// <summary>
        /// Returns the same array when both dimensions already fit, otherwise a new array of
        /// exactly the requested size; for example a 100x20 array asked for 150x5 is replaced by a
        /// 150x5 array.
        /// </summary>
        private static object[,] GetOrResize(object[,] array, int rows, int cols)
        {
            var currentRows = array.GetLength(0);
            var currentCols = array.GetLength(1);
            if (currentRows < rows || currentCols < cols)
            {
                LogHelper.Info($"Need to enlarge the array from rows={currentRows} to {rows}, cols={currentCols} to {cols}");
                return new object[rows, cols];
            }
            return array;
        }

        /// <summary>
        /// Returns true when there are no ordered fields or all planned moves ran, and false only
        /// when cancellation is seen after a move; moves already made stay in place.
        /// DrawHeaderCycles restarts at 1 and counts moves, so DoEvents runs on every second move.
        /// </summary>
        protected bool ReOrderColumns()
        {
            DrawHeaderCycles = 1;

            if (!Widget.WidgetDataForTable.OrderedFields.Any())
            {
                return true;
            }

            // Index p of the list describes ListColumns position p+1 and holds the target field's
            // ColumnIndex, or 0 for a custom column; the planner's From and To are used directly
            // as 1-based ListColumns indexes.
            var targetByPosition = BuildTargetByPosition();
            IReadOnlyList<ColumnMove> moves = ColumnReorderPlanner.ComputeMoves(targetByPosition);

            LogHelper.Info($"ReOrderColumns -> {moves.Count} moves planned for {targetByPosition.Count} columns");

            foreach (var move in moves)
            {
                Range sourceRange = _table.ListColumns[move.From].Range;
                Range destinationRange = _table.ListColumns[move.To].Range;
                try
                {
                    LogHelper.Info("Cut from " + RangeExtensions.TryGetAddress(sourceRange) + " to " + RangeExtensions.TryGetAddress(destinationRange));
                    // Cut runs first while its result is evaluated as the argument, so the Insert
                    // at the destination inserts the cut column there and shifts the destination
                    // and later columns right.
                    destinationRange.Insert(XlInsertShiftDirection.xlShiftToRight, sourceRange.Cut(System.Reflection.Missing.Value));
                }
                finally
                {
                    // Released in finally so a failed move still frees both COM range references
                    // before the exception leaves the method.
                    if (Marshal.IsComObject(sourceRange)) Marshal.ReleaseComObject(sourceRange);
                    if (Marshal.IsComObject(destinationRange)) Marshal.ReleaseComObject(destinationRange);
                }
                DrawHeaderCycles++;
                if (DrawHeaderCycles % 2 == 0)
                {
                    _ui.DoEvents();
                }
                if (Cts.IsCancellationRequested)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Walks columns left to right and maps each header cell's table named range to the
        /// matching ordered field. For example, headers tagged for fields with ColumnIndex 2 and 1
        /// followed by an untagged column give [2, 1, 0]. A name with no matching field is logged
        /// and also gives 0.
        /// </summary>
        private List<int> BuildTargetByPosition()
        {
            var targetByPosition = new List<int>();
            for (int pos = 1; pos <= _table.ListColumns.Count; pos++)
            {
                var columnRange = _table.ListColumns[pos].Range;
                var cell = columnRange.FirstCell();
                try
                {
                    // GetNamedRange may briefly delete and restore other names on the cell to
                    // reach the table named range.
                    string name = GetNamedRange(cell);
                    WidgetTableField field = name.IsNullOrWhiteSpace() ? null : Widget.WidgetDataForTable.OrderedFields.GetByNamedRange(name);
                    if (!name.IsNullOrWhiteSpace() && field == null)
                    {
                        LogHelper.Warn($"BuildTargetByPosition -> named range {name} has no matching field, treating as custom column");
                    }
                    targetByPosition.Add(field?.ColumnIndex ?? 0);
                }
                finally
                {
                    if (cell != null)
                    {
                        if (Marshal.IsComObject(cell)) Marshal.ReleaseComObject(cell);
                    }
                    if (Marshal.IsComObject(columnRange)) Marshal.ReleaseComObject(columnRange);
                }
            }
            return targetByPosition;
        }

        /// <summary>
        /// Scans columns right to left and queues two kinds for deletion: tagged columns whose name
        /// no longer matches an ordered field, and untagged columns that sit left of a tagged one.
        /// Untagged columns at the right edge are kept as custom columns. Example with columns A
        /// tagged and matched, B untagged, C tagged but unmatched, D untagged: D is kept, C and B
        /// are queued, A is kept. Returns false only on cancellation, which happens before any
        /// deletion.
        /// </summary>
        protected bool DeleteOldColumns(string pivotAddress)
        {
            if (!Widget.WidgetDataForTable.OrderedFields.Any())
            {
                return true;
            }

            var hasColumnsToDelete = false;
            var listColumnToDelete = new List<ListColumn>();
            HashSet<string> namedRangesToDelete = new HashSet<string>();
            var customColumnSeen = false;
            var totalCols = _table.ListColumns.Count;
            for (var i = _table.ListColumns.Count; i >= 1; i--)
            {
                var listColumn = _table.ListColumns[i];
                var firstCell = listColumn.Range.FirstCell();
                var customNamedRange = GetNamedRange(firstCell);
                bool isCustomRange = customNamedRange.IsNullOrWhiteSpace();

                if (isCustomRange)
                {
                    if (customColumnSeen)
                    {
                        listColumnToDelete.Add(listColumn);
                        LogHelper.Info($"Add field to delete -> custom column in the middle of table name={firstCell.Value}");
                    }
                }
                else
                {
                    // From here on every untagged column met further left is treated as stray and
                    // queued.
                    customColumnSeen = true;
                    var orderedField = Widget.WidgetDataForTable.OrderedFields.GetByNamedRange(customNamedRange);
                    if (orderedField == null)
                    {
                        LogHelper.Info($"Add field to delete -> exists in old, but does not exist in new schema name={firstCell.Value}");
                        listColumnToDelete.Add(listColumn);
                        // Collected in a set so a name shared by two columns is deleted from the
                        // workbook only once.
                        namedRangesToDelete.AddIfNotExists(customNamedRange);
                        if (Cts.IsCancellationRequested)
                        {
                            return false;
                        }
                    }
                }
            }

            var columnsCountToDelete = listColumnToDelete.Count;
            // Deletion waits until the scan ends, so the scan reads column positions before any of
            // them shift.
            foreach (var listColumn in listColumnToDelete)
            {
                try
                {
                    LogHelper.Info("Deleting " + listColumn.Name);
                    listColumn.Delete();
                    hasColumnsToDelete = true;
                }
                catch (COMException comException)
                {
                    // Excel refuses to remove a column that still carries
                    // validation objects (e.g., a dropdown list the user added
                    // on top of a widget-managed header). The user is expected
                    // to clear validation manually; we surface the error and
                    // keep the column rather than crashing the refresh.
                    comException.LogExceptionError("Failed to delete column due to existing validations on it.", null, true);
                }
            }

            foreach (var namedRange in namedRangesToDelete)
            {
                // Only names that pass the table named range check are removed from the workbook.
                if (WidgetTableField.IsTableNamedRange(namedRange))
                {
                    LogHelper.Info("Deleting " + namedRange);
                    NameRangesManager.TryDeleteName(_workbook, namedRange);
                }
            }

            // Compares the number of queued columns, not the number actually deleted, with the
            // column count taken before the scan. pivotAddress is an A1 string captured by the
            // caller before any deletion, and the table is rebuilt from that cell.
            if (columnsCountToDelete == totalCols)
            {
                LogHelper.Info("DeleteOldColumns --> all columns were deleted, recreate table");
                _pivotCell = _worksheet.Range[pivotAddress];
                _table = null;
                _table = GetOrCreateListForWidgetRange(_pivotCell);
            }

            if (hasColumnsToDelete)
            {
                // After deletions the pivot cell is read again from the table's first header cell
                // and the widget start is marked there.
                ReInitPivotCell();
            }

            return true;
        }

        /// <summary>
        /// With empty data only the existing ListObject is looked up by name and the managed
        /// columns are counted. Otherwise the table is built or fetched over a two-row header range
        /// and fitted to the ordered fields. The finally block gives the pivot cell the start name
        /// again even on cancellation or early return.
        /// </summary>
        protected override void DrawHeader()
        {
            LogHelper.Info("Start DrawHeader -> new implementation.");
            if (Widget.WidgetDataForTable.IsEmpty)
            {
                LogHelper.Info("Start DrawHeader -> the table is empty.");
                _table = _worksheet.ListObjects.GetListObjectByName(Widget.ListName);
                _numberOfManagedCols = _table == null ? 0 : GetManagedColumnCount();
                return;
            }
            else
            {
                LogHelper.Info("Pivot cell is: " + _pivotCell.TryGetAddress());
                // One row down and one column per ordered field; for a pivot at B2 with 4 fields
                // the end cell is E3, so the header range is B2:E3.
                var cellEnd = _pivotCell.Offset[1, Widget.WidgetDataForTable.OrderedFields.Count - 1];
                LogHelper.Info("Data end for table: " + cellEnd.TryGetAddress());
                var rangeHeader = _worksheet.Range[_pivotCell, cellEnd];
                LogHelper.Info("Table header range: " + rangeHeader.TryGetAddress());

                _table = GetOrCreateListForWidgetRange(rangeHeader);
                if (_table == null)
                {
                    LogHelper.Error("Table is null -> can't be created.");
                    return;
                }
            }

            var pivotIndex = 0;
            var tableConfig = _storage.GetTableConfig(_contextArgs.Document, Widget.Key);
            try
            {
                LogHelper.Info($"DrawHeader() -> Deleting {Widget.StartWidgetNamedRange}");
                // The start name is removed before columns are deleted or moved and is set again
                // on the final pivot cell in the finally block.
                NameRangesManager.TryDeleteName(_workbook, Widget.StartWidgetNamedRange);
                if (!DeleteOldColumns(_pivotCell?.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1]))
                {
                    return;
                }

                LogHelper.Info("Header range of table is " + _table.HeaderRowRange.TryGetAddress());
                foreach (var widgetTableField in Widget.WidgetDataForTable.OrderedFields)
                {
                    var fieldValue = widgetTableField.DisplayFormat;
                    var modelRange = widgetTableField.NamedRangeField;
                    bool isNewField = tableConfig == null;

                    ListColumn currentListColumn = null;

                    if (modelRange != null)
                    {
                        var namedRange = _worksheet.GetRange(widgetTableField.NamedRange);
                        // The named range's cell value is the current header text, which is then
                        // used as the column name to find the existing ListColumn.
                        if (namedRange != null && namedRange.Value2 != null)
                        {
                            currentListColumn = _table.ListColumns[namedRange.Value2];
                        }
                        else
                        {
                            LogHelper.Info($"Can't find named range {widgetTableField.NamedRange} -> probably deleted by user.");
                        }
                    }

                    if (currentListColumn == null)
                    {
                        try
                        {
                            LogHelper.Info("New field in the server, inserting field " + fieldValue);
                            // Inserting at pivotIndex + 1 places a new field right after the
                            // fields already handled in this loop. If the insert throws, the
                            // column already at that position is reused and renamed for this
                            // field.
                            currentListColumn = _table.ListColumns.Add(pivotIndex + 1);
                        }
                        catch (COMException comException)
                        {
                            LogHelper.Error($"Failed to get column by named range {widgetTableField.NamedRange} - {comException.Message}");
                            currentListColumn = _table.ListColumns[pivotIndex + 1];
                        }
                    }

                    // Tags the header cell unless it already carries a name that is not a table
                    // named range.
                    SetColumnNamedRange(currentListColumn.Range.FirstCell(), widgetTableField);
                    currentListColumn.Name = widgetTableField.Name;

                    // The variable is the header cell. Pivot fields are formatted only when they
                    // have a LabelFormat, other fields always get ValuesFormat, and the header
                    // text comes from ExcelValueFormat.
                    var valuesRange = currentListColumn.Range.FirstCell();
                    if (widgetTableField.IsPivot)
                    {
                        if (widgetTableField.LabelFormat != null)
                        {
                            RangeExtensions.TrySetFormat(valuesRange, widgetTableField.LabelFormat);
                        }
                    }
                    else
                    {
                        RangeExtensions.TrySetFormat(valuesRange, widgetTableField.ValuesFormat);
                    }
                    valuesRange.Value = widgetTableField.ExcelValueFormat;
                    LogHelper.Debug($"Field value={valuesRange.Value}, isNewField={isNewField}");

                    valuesRange.Font.Bold = true;
                    // On cancellation the managed and total column counts keep their previous
                    // values.
                    if (Cts.IsCancellationRequested)
                    {
                        return;
                    }

                    pivotIndex++;
                }

                // The result is not checked, so custom columns are counted even if reordering
                // stopped early.
                ReOrderColumns();
                var customColumnsCount = 0;
                if (Widget.WidgetDataForTable.OrderedFields.Any())
                {
                    // Counts columns from the right edge until the first one tagged with a table
                    // named range; for example, five columns whose last two are untagged give 2
                    // custom columns.
                    for (var i = _table.ListColumns.Count; i >= 1; i--)
                    {
                        var listColumn = _table.ListColumns[i];
                        var firstCell = listColumn.Range.FirstCell();
                        var name = GetNamedRange(firstCell);
                        if (!name.IsNullOrWhiteSpace() && WidgetTableField.IsTableNamedRange(name))
                        {
                            break;
                        }

                        LogHelper.Info($"Found custom column {firstCell.Value}");
                        customColumnsCount++;
                    }
                }
                ReInitPivotCell();

                _numberOfManagedCols = Widget.WidgetDataForTable.OrderedFields.Count;
                _totalCols = _numberOfManagedCols + customColumnsCount;
                LogHelper.Info($"Total managed cols={_numberOfManagedCols}");
            }
            finally
            {
                if (_pivotCell != null)
                {
                    LogHelper.Info($"DrawHeader() -> setting {_pivotCell?.TryGetAddress()} {Widget.StartWidgetNamedRange}");
                    _pivotCell?.TrySetName(Widget.StartWidgetNamedRange);
                }
            }
        }

        /// <summary>
        /// Counts leading columns left to right whose header name is a table named range or the
        /// widget start name, stopping at the first that is neither. It reads names with
        /// TryGetName, so unlike GetNamedRange it never deletes or restores names.
        /// </summary>
        protected int GetManagedColumnCount()
        {
            var count = _table.ListColumns.Count;
            var managedCols = 0;
            for (var i = 1; i <= count; i++)
            {
                var listColumn = _table.ListColumns[i];
                var cell = listColumn.Range.FirstCell();
                var name = cell.TryGetName();
                if (name.IsNullOrWhiteSpace() || (!WidgetTableField.IsTableNamedRange(name) && name != Widget.StartWidgetNamedRange))
                {
                    break;
                }
                managedCols++;
            }

            return managedCols;
        }

        /// <summary>
        /// Existing names that are not table named ranges are left on the cell; an empty name or a
        /// table named range is replaced through the names manager.
        /// </summary>
        protected override void SetColumnNamedRange(Range range, WidgetTableField field)
        {
            var existingName = range.TryGetName();
            if (!existingName.IsNullOrWhiteSpace() && !WidgetTableField.IsTableNamedRange(existingName))
            {
                return;
            }

            NameRangesManager.SetCellByNamedRange(_workbook, (Worksheet)_worksheet, field.NamedRange, range);
        }

        /// <summary>
        /// Does nothing when there is no table; otherwise takes the header row's first cell as the
        /// pivot and marks the widget start there.
        /// </summary>
        protected void ReInitPivotCell()
        {
            if (_table != null)
            {
                _pivotCell = _table.HeaderRowRange.Cells[1, 1];
                SetWidgetStart();
            }
        }

        /// <summary>
        /// With no table, a two-row table spanning _totalCols columns is created at the pivot and
        /// the empty row value is written into it. With an existing table, filters and sort are
        /// cleared, the table is shrunk to its header plus one body row, leftover rows are cleared,
        /// and the empty row value is written.
        /// </summary>
        protected void DrawEmptyTable()
        {
            if (_table == null)
            {
                LogHelper.Error("Can't create table with 0 (zero) columns.");
                var xlActiveCell = _pivotCell.Offset[1, _totalCols - 1];
                var cell = _worksheet.Range[_pivotCell, xlActiveCell];
                _table = GetOrCreateListForWidgetRange(cell);
                SetEmpty();
                return;
            }
            _table.ClearTableFilters();
            _table.ClearTableSort();

            // Row and column counts are read before the resize so ClearRows knows how far the old
            // data reached.
            var prevRowsCount = _table.ListRows.Count;
            var hasTotals = false;
            if (_table != null)
            {
                hasTotals = _table.ShowTotals;
            }

            // A shown totals row is hidden while the table shrinks and shown again at the end,
            // after the empty row is written.
            if (hasTotals)
            {
                _table.ShowTotals = false;
            }

            var prevCols = _table.ListColumns.Count;
            // Resize[2] keeps the width and sets the height to two rows: the header and one body
            // row.
            var rangeFromFirstCellToLast = _table.Range.Resize[2];
            _table.Resize(rangeFromFirstCellToLast);

            ClearRows(prevRowsCount, prevCols);

            SetEmpty();


            if (hasTotals)
            {
                _table.ShowTotals = true;
            }
        }

        protected void ClearRows(int prevRowsCount, int prevCols)
        {
            try
            {
                // Starts two rows under the pivot, just below the kept body row. For a pivot at A1
                // with prevRowsCount 5 and prevCols 3 it clears A3:D6; when prevRowsCount is 1 the
                // end row offset is raised to 2. Failures are logged and not rethrown.
                var ra = _worksheet.Range[_pivotCell.Offset[2], _pivotCell.Offset[prevRowsCount == 1 ? 2 : prevRowsCount, prevCols]];
                LogHelper.Info("Try to delete " + ra.TryGetAddress());
                ra.TryClearContentAndFormats();
            }
            catch (Exception e)
            {
                e.LogExceptionError(nameof(ClearRows));
            }
        }

        protected void SetEmpty()
        {
            try
            {
                // Covers the first body row across the managed columns only; a pivot at A1 with 3
                // managed columns gives A2:C2. Failures are logged and not rethrown.
                var offset = _pivotCell.Offset[1, _numberOfManagedCols - 1];
                var rv = _worksheet.Range[_pivotCell.Offset[1], offset];
                LogHelper.Info("Try to set empty " + rv.TryGetAddress());
                rv.TrySetValue(EmptyRowValue);
            }
            catch (Exception e)
            {
                e.LogExceptionError(nameof(SetEmpty));
            }
        }

        /// <summary>
        /// Returns false when the table cannot be created or when any step throws, which is logged.
        /// The buffer holds only managed columns, so custom columns to the right keep their cell
        /// values while the table is resized around them.
        /// </summary>
        protected bool DrawTableWithData()
        {
            try
            {
                var hasTotals = false;
                var prevRowsCount = 0;
                if (_table != null)
                {
                    hasTotals = _table.ShowTotals;
                    prevRowsCount = _table.ListRows.Count;
                }

                if (hasTotals)
                {
                    _table.ShowTotals = false;
                }

                var valuesRowsCount = Widget.WidgetDataForTable.Data.Count;
                // With the pivot at A1, 10 data rows, 5 total and 3 managed columns, dataCell is
                // E11 and managedCell is C11.
                var dataCell = _pivotCell.Offset[valuesRowsCount, _totalCols - 1];
                var managedCell = _pivotCell.Offset[valuesRowsCount, _numberOfManagedCols - 1];
                var rangeFromFirstCellToLast = _worksheet.Range[_pivotCell, dataCell];

                _table = GetOrCreateListForWidgetRange(rangeFromFirstCellToLast);
                if (_table == null)
                {
                    LogHelper.Error($"Draw -> list can not be create {Widget.Key}");
                    return false;
                }

                // Filters and sort are saved before they are cleared, so rows are written in
                // buffer order; both are reapplied at the end.
                var filterOptions = _table.GetFilters();
                var sortOptions = _table.GetSortOptions();
                _table?.ClearTableFilters();
                _table?.ClearTableSort();

                // The buffer is shared by all instances and only ever grows. It is cleared before
                // each draw, and only the written area is sent to Excel.
                _staticBufferArray = GetOrResize(_staticBufferArray, valuesRowsCount, _numberOfManagedCols);
                Array.Clear(_staticBufferArray, 0, _staticBufferArray.Length);
                // Maps each pivot field's Value text to its position in OrderedFields, which
                // becomes its buffer column. A repeated Value makes Add throw, and the outer catch
                // then returns false.
                var pivotIndexes = new Dictionary<string, int>();
                for (var i = 0; i < Widget.WidgetDataForTable.OrderedFields.Count; i++)
                {
                    if (Widget.WidgetDataForTable.OrderedFields[i].IsPivot)
                    {
                        pivotIndexes.Add(Widget.WidgetDataForTable.OrderedFields[i].Value.ToString(), i);
                    }
                }

                for (var rowIndex = 0; rowIndex < valuesRowsCount; rowIndex++)
                {
                    try
                    {
                        var rowValues = Widget.WidgetDataForTable.Data[rowIndex];
                        // Pivot values go to the column found in pivotIndexes, while non-pivot
                        // values use their position in Fields as the buffer column. A row that
                        // throws is logged and left partly filled, and later rows still run.
                        for (var valueIndex = 0; valueIndex < rowValues.Count; valueIndex++)
                        {
                            var field = Widget.WidgetDataForTable.Fields[valueIndex];
                            if (field.IsPivot)
                            {
                                var fieldValue = field.Value.ToString();
                                if (pivotIndexes.ContainsKey(fieldValue))
                                {
                                    var index = pivotIndexes[fieldValue];
                                    _staticBufferArray[rowIndex, index] = rowValues[valueIndex].ToNormalizedValue(
                                        Widget.Schema.FunctionAggType == FunctionAggType.UniqueValues);
                                }
                                else
                                {
                                    LogHelper.Warn($"Not found {fieldValue} of axis {field.Name}");
                                }
                            }
                            else
                            {
                                // Without _drawZeros the value is the schema axis's numeric form,
                                // or null when the field has no schema axis.
                                _staticBufferArray[rowIndex, valueIndex] = _drawZeros ? 0 : field.SchemaAxis?.FormatValueGetNumber(rowValues[valueIndex]);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        e.LogExceptionError("Build table array.");
                    }
                }

                // Total table height including the header, never below 2, so a table always keeps
                // one body row; 0 or 1 data rows give 2, and 5 rows give 6.
                var rangeCount = valuesRowsCount < 2 ? 2 : valuesRowsCount + 1;
                var rangeSizeToFit = _table.Range.Resize[rangeCount];
                _table.Resize(rangeSizeToFit);
                // A table with no body rows has a null DataBodyRange, so one row is added before
                // formats and values are written.
                if (_table.DataBodyRange == null)
                {
                    _table.ListRows.Add();
                }

                // Clears rows the previous, taller table used; with 8 old rows and 5 new ones,
                // rangeCount is 6 and row offsets 6 through 8 are cleared across _totalCols.
                if ((prevRowsCount + 1) > rangeCount)
                {
                    var ra = _worksheet.Range[_pivotCell.Offset[valuesRowsCount + 1], _pivotCell.Offset[prevRowsCount, _totalCols]];
                    LogHelper.Info("Try to delete " + ra.TryGetAddress());
                    ra.TryClearContentAndFormats();
                }

                // Columns are found by the field's DisplayFormat header text; a field with no
                // matching column is skipped. A non-pivot date field without ValuesFormat takes
                // its axis's ValueFormat, and a text field still without a format gets the text
                // format.
                foreach (var widgetTableField in Widget.WidgetDataForTable.Fields)
                {
                    var listColumn = _table.ListColumns.GetListColumn(widgetTableField.DisplayFormat);
                    var format = widgetTableField.ValuesFormat;
                    if (format.IsNullOrWhiteSpace() && !widgetTableField.IsPivot && widgetTableField.SchemaAxis != null && Types.IsDate(widgetTableField.SchemaAxis.Type))
                    {
                        format = widgetTableField.SchemaAxis.ValueFormat;
                    }

                    if (format.IsNullOrWhiteSpace() && widgetTableField.DataType == DataType.Text)
                    {
                        format = RangeExtensions.TEXT_FORMAT;
                    }

                    listColumn?.DataBodyRange?.TrySetFormat(format);
                }

                if (_table.DataBodyRange != null)
                {
                    var managedRange = _worksheet.Range[_pivotCell.Offset[1], managedCell];
                    var addressStr = managedRange.TryGetAddress();
                    LogHelper.Info($"managedRange = {addressStr} - array max len={_staticBufferArray.GetLength(0)}X{_staticBufferArray.GetLength(1)}");
                    LogHelper.Info($"managedRange = {addressStr} - data len={valuesRowsCount}X{_numberOfManagedCols}");
                    // Only the managed block is assigned, starting one row below the pivot, so the
                    // custom columns to the right are not overwritten.
                    managedRange.set_Value(Type.Missing, _staticBufferArray);
                }

                // The end cell covers custom columns as well as managed ones.
                SetWidgetEnd(dataCell);
                if (hasTotals)
                {
                    _table.ShowTotals = true;
                }

                LogHelper.Info($"ApplyFilterOptions -> count={filterOptions.Count}");
                _table?.ApplyFilterOptions(filterOptions);
                LogHelper.Info($"ApplySortOptions -> count={sortOptions.Count}");
                _table?.ApplySortOptions(sortOptions);
                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionError("Draw");
            }

            return false;
        }

        /// <summary>
        /// Returns false only when the data path fails; the empty-table path always continues to
        /// SetWidgetStart.
        /// </summary>
        public override bool Draw()
        {
            InitDraw();
            LogHelper.Info("Draw new table mode");
            if (Widget.WidgetDataForTable.IsEmpty)
            {
                DrawEmptyTable();
            }
            else if (!DrawTableWithData())
            {
                return false;
            }

            SetWidgetStart();
            return true;
        }

        /// <summary>
        /// Picks the pivot cell in order: the cell holding the widget start name, then the first
        /// cell of the list named ListName, then A1 of the context sheet.
        /// </summary>
        protected override void InitPivotCell()
        {
            InitialActiveCellOffset = 0;
            var sheet = _contextArgs.Sh.AsWorksheet();
            _pivotCell = sheet.GetCell(Widget.StartWidgetNamedRange);
            if (_pivotCell == null)
            {
                _pivotCell = GetFirstTableCellIfExists(sheet, Widget.ListName);
            }

            if (_pivotCell == null)
            {
                _pivotCell = sheet.GetCell("A1");
            }

            LogHelper.Info("Pivot cell address=" + _pivotCell.TryGetAddress());
        }

        /// <summary>
        /// A cell can carry several workbook names. While the name read is present but not a table
        /// named range, it is deleted so the next read can reach another one, for at most 10 reads.
        /// Every deleted name is then set again on this cell. The result is the table named range,
        /// an empty value when none is found, or a non-table name if the 10 reads run out;
        /// exceptions are logged and the last name read is returned.
        /// </summary>
        private string GetNamedRange(Range range)
        {
            var brokenNamedRanges = new List<string>();
            var firstCellFormula = range.TryGetName();
            try
            {
                for (var i = 10; !firstCellFormula.IsNullOrWhiteSpace() && i > 0; firstCellFormula = range.TryGetName(), i--)
                {
                    if (WidgetTableField.IsTableNamedRange(firstCellFormula))
                    {
                        break;
                    }
                    LogHelper.Info($"GetNamedRange found non table name range {firstCellFormula}");
                    brokenNamedRanges.Add(firstCellFormula);
                    NameRangesManager.TryDeleteName(_workbook, firstCellFormula);
                }

                foreach (var brokenNamedRange in brokenNamedRanges)
                {
                    range.TrySetName(brokenNamedRange);
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError("WidgetDrawTableNew.GetNamedRange");
            }

            return firstCellFormula;
        }
    }
}
