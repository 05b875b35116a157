/*
 * Extension methods for Excel interop worksheets and sheet collections. Most wrap a single COM
 * call in try/catch, log any failure through the logging extensions, and return false, null or
 * nothing instead of throwing. Column grouping builds on IsColumnGrouped: GroupColumns asks
 * AreColumnsGrouped whether every column is already grouped, and UngroupColumns asks
 * IsAnyColumnGrouped whether at least one is. TryGetShapes does the name matching for the shape
 * count and delete helpers. TryGetProtectionSettings takes a snapshot that TrySafeProtect can
 * later apply again. No state is kept between calls.
 */
using static ExcelExtensions.CommonExcelObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Microsoft.Office.Interop.Excel;
using System.Threading;

namespace ExcelExtensions
{
    public static class WorksheetExtensions
    {
        /// <summary>
        /// Groups the columns from startColumn to endColumn (1-based) and then hides or shows them
        /// as a block. Returns false on bad indexes, on a missing range, when every column is
        /// already grouped, or when Excel throws. Returns true only after both the group and the
        /// visibility change succeed.
        /// </summary>
        public static bool GroupColumns(this _Worksheet worksheet, int startColumn, int endColumn, bool isHidden)
        {
            // endColumn must be strictly greater than startColumn, so a single column is rejected.
            // For example, 4..4 fails while 3..5 passes.
            if (startColumn < 1 || endColumn < 1 || endColumn <= startColumn)
            {
                LogHelper.Error($"{nameof(GroupColumns)} - invalid parameters for worksheet = {worksheet.Name}. startColumn = {startColumn}, endColumn = {endColumn}");
                return false;
            }

            try
            {
                // The range spans row 1 only, from the start column to the end column. For
                // example, 3..5 gives cells C1:E1. EntireColumn below widens it to whole columns.
                dynamic col = worksheet.Range[worksheet.Cells[1, startColumn], worksheet.Cells[1, endColumn]];

                if (col == null)
                {
                    LogHelper.Info($"{worksheet.Name} start column {startColumn} or end column {endColumn} doesn't exist.");
                    return false;
                }

                /* Do not regroup - if already exists */
                if (AreColumnsGrouped(worksheet, startColumn, endColumn))
                {
                    LogHelper.Info($"{worksheet.Name} start column {startColumn} or end column {endColumn} are already grouped.");
                    return false;
                }

                // Group has to run before Hidden is set, so that the hidden state applies to
                // columns that are already outlined.
                col.Group();

                col.EntireColumn.Hidden = isHidden;
            }
            catch (Exception e)
            {

                e.LogExceptionError("GroupColumns  - Failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes one level of grouping from the column span. Returns false when the indexes are
        /// invalid, when no column in the span is grouped, or when Excel throws.
        /// </summary>
        public static bool UngroupColumns(this _Worksheet worksheet, int startColumn, int endColumn)
        {
            if (startColumn < 1 || endColumn < 1 || endColumn <= startColumn)
            {
                LogHelper.Error($"{nameof(GroupColumns)} - invalid parameters for worksheet = {worksheet.Name}. startColumn = {startColumn}, endColumn = {endColumn}");
                return false;
            }

            try
            {
                dynamic col = worksheet.Range[worksheet.Cells[1, startColumn], worksheet.Cells[1, endColumn]];

                if (col == null)
                {
                    return false;
                }

                /* not able to ungroup if columns are not grouped */
                if (!IsAnyColumnGrouped(worksheet, startColumn, endColumn))
                {
                    LogHelper.Info($"{nameof(UngroupColumns)} for worksheet = {worksheet.Name}, startColumn = {startColumn}, endColumn = {endColumn} - no grouping detected, Not Ungrouping.");
                    return false;
                }

                col.Ungroup();
            }
            catch (Exception e)
            {
                e.LogExceptionError($"{nameof(UngroupColumns)} for worksheet = {worksheet.Name}, startColumn = {startColumn}, endColumn = {endColumn} - Failed!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks every column in the inclusive span and stops at the first one that fails
        /// IsColumnGrouped. If start is greater than end, the loop never runs and the result is
        /// true.
        /// </summary>
        public static bool AreColumnsGrouped(this _Worksheet worksheet, int startColumnIndex, int endColumnIndex, bool? hidden = null)
        {
            for (var i = startColumnIndex; i <= endColumnIndex; i++)
            {
                if (!IsColumnGrouped(worksheet, i, hidden))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stops at the first grouped column. If start is greater than end, the result is false.
        /// The hidden filter is never passed here, so hidden and visible groups both count.
        /// </summary>
        public static bool IsAnyColumnGrouped(this _Worksheet worksheet, int startColumnIndex, int endColumnIndex)
        {
            for (var i = startColumnIndex; i <= endColumnIndex; i++)
            {
                if (IsColumnGrouped(worksheet, i))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Checks if a specific column is at least partially grouped (including nested levels)
        /// If 'Hidden' is specified, the outline group's visibility must be the same as the 'Hidden' parameter. if not, false is returned.
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="columnIndex">1-based index</param>
        /// <param name="hidden">Is to look for hidden or unhidden group - default, return all grouped columns.</param>
        /// <returns></returns>
        public static bool IsColumnGrouped(this _Worksheet worksheet, int columnIndex, bool? hidden = null)
        {
            // Only negative indexes are turned away here. Any other index goes to Excel, and a
            // failure there throws to the caller.
            if (columnIndex < 0)
            {
                return false;
            }

            Range column = (Range)worksheet.Cells.Columns[columnIndex];
            // Check if the column is part of an outline/group
            var grouped = column != null && column.OutlineLevel > 1;
            // When hidden is set, a grouped column counts only if its Hidden flag equals that
            // value. For example, with hidden = true, a grouped but visible column gives false. A
            // column that is not grouped gives false whatever hidden is.
            return hidden.HasValue && grouped ? column.Hidden == hidden : grouped;
        }


        /// <summary>
        /// Returns the shape with exactly this name. If Shapes.Item throws, the error is logged and
        /// null is returned.
        /// </summary>
        public static Shape TryGetShape(this _Worksheet ws, string shapeName)
        {
            try
            {
                return ws.Shapes.Item(shapeName);
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return null;
        }

        /// <summary>
        /// Collects every shape on the sheet whose name matches one of shapeNames. By default the
        /// name must match exactly; when contains is true, a substring match is enough. Each shape
        /// is added at most once. Entries that are null or whitespace never match.
        /// </summary>
        public static List<Shape> TryGetShapes(this _Worksheet ws, List<string> shapeNames, bool contains = false)
        {
            var shapes = new List<Shape>();

            try
            {
                // An empty name list returns an empty list without touching the Shapes collection.
                // A null list throws inside Any, which is caught, so it also returns an empty
                // list.
                if (!shapeNames.Any())
                {
                    return shapes;
                }

                foreach (Shape shape in ws.Shapes)
                {
                    // When contains is true and no substring matches, the else branch still tries
                    // an exact match, which cannot succeed where the substring test failed.
                    if (contains && shapeNames.Any(sn => !sn.IsNullOrWhiteSpace() && shape.Name.Contains(sn)))
                    {
                        shapes.Add(shape);
                    }
                    else if (shapeNames.Any(sn => !sn.IsNullOrWhiteSpace() && shape.Name == sn))
                    {
                        shapes.Add(shape);
                    }
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError("TryGetShape");
            }

            return shapes;
        }

        /// <summary>
        /// Counts matches using the same rules as TryGetShapes. A failed lookup therefore counts as
        /// zero.
        /// </summary>
        public static int TryGetShapesCount(this _Worksheet ws, List<string> shapeNames, bool contains = false)
        {
            return ws.TryGetShapes(shapeNames, contains).Count;
        }

        /// <summary>
        /// Deletes every shape that matches. The sheet is unprotected through protectionHelper only
        /// when at least one shape matched. Returns false if nothing matched or a delete failed;
        /// shapes deleted before the failure stay deleted.
        /// </summary>
        public static bool TryDeleteShapes(this _Worksheet ws, List<string> shapeNames, ProtectionHelper protectionHelper, bool contains = false)
        {
            try
            {
                var shapes = ws.TryGetShapes(shapeNames, contains);

                if (shapes.IsNullOrEmpty())
                {
                    return false;
                }

                // Unprotecting has to happen before Delete, because shapes on a protected sheet
                // may not be removable.
                protectionHelper.TryUnprotect();

                foreach (Shape shape in shapes)
                {
                    shape.Delete();
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tests protection by calling Unprotect with an empty string. A COMException means true;
        /// any other outcome means false. When the call succeeds on a protected sheet, that sheet
        /// is left unprotected.
        /// </summary>
        public static bool IsPasswordProtected(this _Worksheet worksheet)
        {
            var isProtected = false;
            try
            {
                worksheet.Unprotect("");
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                isProtected = true;
            }

            return isProtected;
        }

        /// <summary>
        /// Both Hidden and VeryHidden count as hidden. If reading Visible throws, the result is
        /// false.
        /// </summary>
        public static bool IsHidden(this Worksheet worksheet)
        {
            try
            {
                return worksheet.Visible == XlSheetVisibility.xlSheetHidden ||
                       worksheet.Visible == XlSheetVisibility.xlSheetVeryHidden;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a rectangular range from 1-based corner indexes. For example, (2, 1, 4, 3) gives
        /// A2:C4. Returns null for any index at or below zero, for reversed corners, or when Excel
        /// throws.
        /// </summary>
        public static Range? TryCreateRange(this _Worksheet sh, int startRow, int startColumn, int endRow, int endColumn)
        {
            try
            {
                if (startRow <= 0 || startColumn <= 0 || endRow <= 0 || endColumn <= 0)
                {
                    return null;
                }

                if (endRow < startRow || endColumn < startColumn)
                {
                    return null;
                }

                dynamic? from = sh.Cells[startRow, startColumn];
                dynamic? to = sh.Cells[endRow, endColumn];

                return sh.Range[from, to];
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return null;
        }

        /// <summary>
        /// Accepts one cell reference, or two references joined by a single colon. "A1" goes
        /// through Range[x], and "A1:C3" goes through Range[from, to]. An address with more than
        /// one colon splits into three or more parts, so the method returns null without logging.
        /// </summary>
        public static Range? TryCreateRangeFromAddress(this _Worksheet sh, string address)
        {
            try
            {
                var split = address.Split(':');
                if (split.Length == 2)
                {
                    return sh.Range[split[0], split[1]];
                }

                if (split.Length == 1)
                {
                    return sh.Range[split[0]];
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return null;
        }

        /// <summary>
        /// Passes the whole address string to Excel without splitting it, so comma-separated
        /// multi-area addresses stay in one Range. A null sheet or a blank address returns null
        /// before any COM call.
        /// </summary>
        public static Range? TryCreateMultiAreaRange(this _Worksheet sh, string address)
        {
            try
            {
                if (sh == null || string.IsNullOrWhiteSpace(address))
                {
                    return null;
                }

                return sh.Range[address];
            }
            catch (Exception e)
            {
                e.LogExceptionError("TryCreateMultiAreaRange address=" + address);
            }

            return null;
        }

        public static Microsoft.Office.Interop.Excel.Protection? TryGetProtection(this _Worksheet sh)
        {
            try
            {
                return sh.Protection;
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return null;
        }

        /// <summary>
        /// Takes a snapshot of the sheet's protection flags and its Protection object so that
        /// TrySafeProtect can apply them again later. If reading any flag throws, the whole
        /// snapshot becomes null.
        /// </summary>
        public static ProtectionSettings? TryGetProtectionSettings(this _Worksheet sh)
        {
            try
            {
                return new ProtectionSettings()
                {
                    Protection = TryGetProtection(sh),
                    ProtectionMode = sh.ProtectionMode,
                    ProtectContents = sh.ProtectContents,
                    ProtectDrawingObjects = sh.ProtectDrawingObjects,
                    ProtectScenarios = sh.ProtectScenarios
                };
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return null;
        }

        public static void TrySafeProtect(this _Worksheet sh, ProtectionSettings settings)
        {
            try
            {
                // The password argument is null, so the sheet is protected with no password.
                // ProtectionMode is passed in the UserInterfaceOnly position. If settings or
                // settings.Protection is null, the call throws, and that error is caught and
                // logged like any other.
                sh.Protect(null,
                    settings.ProtectDrawingObjects, settings.ProtectContents, settings.ProtectScenarios, settings.ProtectionMode,
                    settings.Protection.AllowFormattingCells,
                    settings.Protection.AllowFormattingColumns,
                    settings.Protection.AllowFormattingRows,
                    settings.Protection.AllowInsertingColumns,
                    settings.Protection.AllowInsertingRows,
                    settings.Protection.AllowInsertingHyperlinks,
                    settings.Protection.AllowDeletingColumns,
                    settings.Protection.AllowDeletingRows,
                    settings.Protection.AllowSorting,
                    settings.Protection.AllowFiltering,
                    settings.Protection.AllowUsingPivotTables);
            }
            catch (Exception e)
            {
                e.LogExceptionError("TrySetProtectionSettings");
            }
        }

        /// <summary>
        /// Refreshes each pivot table whose source data is a string that matches includeName and
        /// does not match excludeName, both tested with ContainsNoCase. Cancellation is checked
        /// before each pivot and ends the method quietly without throwing. Each failure is logged,
        /// and the loop moves on to the next pivot.
        /// </summary>
        public static void TryRefreshPivotsByListName(this _Worksheet sh, string includeName, string excludeName, ProgressTick? progressTick, CancellationToken cts)
        {
            var i = 0;
            PivotTables pivotTables = (PivotTables)sh.PivotTables();

            foreach (PivotTable pivotTable in pivotTables)
            {
                string innerSource = string.Empty;

                try
                {
                    if (cts.IsCancellationRequested)
                    {
                        return;
                    }

                    string pivotName = pivotTable.Name;

                    dynamic src = pivotTable.SourceData;

                    // Only a SourceData value that is a string can be matched by name. Any other
                    // value is skipped and logged.
                    if (src == null || !(src is string))
                    {
                        LogHelper.Info($"Skip pivot refresh -> sheet={sh.Name} source={src} name={pivotName}");
                        continue;
                    }

                    innerSource = src.ToString();
                    if (!innerSource.ContainsNoCase(excludeName) && innerSource.ContainsNoCase(includeName))
                    {
                        LogHelper.Info("Refreshing Pivot -> sheet=" + sh.Name + " source=" + innerSource + " name=" + pivotName);

                        pivotTable.RefreshTable();

                        // The index i counts every pivot visited, including skipped and failed
                        // ones, because the finally block runs on continue too. For example, if
                        // only the first and third pivots refresh, progressTick receives 0 and
                        // then 2.
                        progressTick?.Invoke(pivotName, i);
                    }
                }
                catch (Exception e)
                {
                    e.LogExceptionError("TryRefreshPivotsByListName innerloop=" + innerSource);
                    continue;
                }
                finally
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Refreshes every pivot table whose SourceData is a string, with no name filter and no
        /// cancellation. A failure on one pivot is logged, and the loop goes on.
        /// </summary>
        public static void TryRefreshPivots(this _Worksheet sh)
        {
            PivotTables pivotTables = (PivotTables)sh.PivotTables();

            foreach (PivotTable pivotTable in pivotTables)
            {
                string innerSource = string.Empty;

                try
                {
                    dynamic src = pivotTable.SourceData;

                    if (src == null || !(src is string))
                    {
                        continue;
                    }

                    innerSource = src.ToString();
                    LogHelper.Info("Refreshing Pivot name source=" + innerSource + " name=" + pivotTable.Name);

                    pivotTable.RefreshTable();
                }
                catch (Exception e)
                {
                    e.LogExceptionError("TryRefreshPivots innerloop=" + innerSource);
                    continue;
                }
            }
        }

        /// <summary>
        /// Accepts a cell address or a name that Excel resolves. A failure is logged as a warning
        /// and returns null.
        /// </summary>
        public static Range? GetRange(this _Worksheet sh, string addressOrName)
        {
            try
            {
                return sh.Range[addressOrName];
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("GetRange -> " + addressOrName);
            }

            return null;
        }

        /// <summary>
        /// Looks the name up in the worksheet's own Names collection only. Any failure, including
        /// an unknown name, is logged as an error and returns null.
        /// </summary>
        public static Range? GetCellByNamedRange(this _Worksheet sh, string namedRange)
        {
            try
            {
                return sh.Names.Item(namedRange).RefersToRange;
            }
            catch (Exception e)
            {
                e.LogExceptionError("Worksheet->GetCellByNamedRange name=" + namedRange);
            }

            return null;
        }

        /// <summary>
        /// Scans column A from row 2 downward and returns the first row whose value is null or
        /// whitespace. For example, if A2 and A3 hold text and A4 is blank, the result is 4. Row 1
        /// is never checked.
        /// </summary>
        public static int GetNextEmptyRowIndex(this _Worksheet sh)
        {
            for (var i = 2; i < int.MaxValue; i++)
            {
                // Each row can read the same cell up to three times through separate Range calls.
                if (sh.Range["A" + i.ToString()].Value == null ||
                    (sh.Range["A" + i.ToString()].Value != null && string.IsNullOrWhiteSpace(sh.Range["A" + i.ToString()].Value.ToString())))
                {
                    return i;
                }
            }

            return 2;
        }

        /// <summary>
        /// Activation errors are logged as warnings and never reach the caller.
        /// </summary>
        public static void SafeActivate(this _Worksheet sh)
        {
            LogHelper.Info("Safe activate sheet");

            try
            {
                sh.Activate();
            }
            catch (Exception e)
            {
                e.LogExceptionWarn();
            }
        }
        public static void SafeSelect(this _Worksheet sh)
        {
            LogHelper.Debug("Safe select sheet");

            try
            {
                sh.Select();
            }
            catch (Exception e)
            {
                e.LogExceptionWarn();
            }
        }

        /// <summary>
        /// Calls Protect with no arguments and logs any failure as a warning.
        /// </summary>
        public static void SafeProtect(this _Worksheet sh)
        {
            LogHelper.Info("Protect file");

            try
            {
                sh.Protect();
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("Protect");
            }
        }

        public static void SafeUnProtect(this _Worksheet sh)
        {
            LogHelper.Info("Unprotect file");

            try
            {
                sh.Unprotect();
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("Unprotect");
            }
        }

        /// <summary>
        /// Builds a formula string that points at the address on this sheet. For example, a sheet
        /// named It's with address A1 gives ='It''s'!A1. Quoting every time also covers names with
        /// spaces.
        /// </summary>
        public static string SheetReferenceAddress(this _Worksheet sh, string address)
        {
            var sheetName = sh.Name;

            // Always wrap the sheet name in single quotes, doubling any quotes it contains
            var quotedSheetName = "'" + sheetName.Replace("'", "''") + "'";

            // Build the formula with the appropriate quoting
            return "=" + quotedSheetName + "!" + address;
        }

        /// <summary>
        /// Deletes every row below index, down to the sheet's last row. For example, index 10
        /// deletes from row 11 to the end. No error handling is applied.
        /// </summary>
        public static void DeleteRowsAfter(this Worksheet ws, int index)
        {
            ws.Rows[(index + 1) + ":" + ws.Rows.Count].Delete();
        }

        /// <summary>
        /// Counts the sheet as protected if any one of contents, drawing objects or scenarios is
        /// protected. A null sheet yields false through the null-conditional reads.
        /// </summary>
        public static bool TryGetIsProtected(this _Worksheet ws)
        {
            try
            {
                return ws?.ProtectContents == true || ws?.ProtectDrawingObjects == true || ws?.ProtectScenarios == true;
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return false;
        }

        public static bool TryGetFilterMode(this _Worksheet ws)
        {

            try
            {
                // The property pattern also covers a null sheet, which yields false.
                return ws is { FilterMode: true };
            }
            catch (Exception e)
            {
                e.LogExceptionWarn();
            }

            return false;
        }

        /// <summary>
        /// Returns the first and last sheet rows covered by the AutoFilter range. For example, a
        /// range starting at row 3 with 10 rows gives (3, 12). Returns null when the sheet has no
        /// AutoFilter.
        /// </summary>
        public static (int startRow, int endRow)? TryGetAutoFilterRows(this _Worksheet ws)
        {
            AutoFilter? autoFilter = null;
            Range? range = null;
            Range? rows = null;

            try
            {
                autoFilter = ws?.AutoFilter;
                range = autoFilter?.Range;

                if (range != null)
                {
                    rows = range.Rows;

                    // The tuple is built before the finally block runs, so releasing the COM
                    // objects afterwards does not affect the returned row numbers.
                    return (startRow: range.Row, endRow: range.Row + rows.Count - 1);
                }
            }
            catch (Exception e)
            {
                e.LogExceptionWarn();
            }
            finally
            {
                if (rows != null)
                {
                    rows.ReleaseComObject();
                }

                if (range != null)
                {
                    range.ReleaseComObject();
                }

                if (autoFilter != null)
                {
                    autoFilter.ReleaseComObject();
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the active filter criteria. Any exception from ShowAllData is logged as a warning
        /// and reported as false.
        /// </summary>
        public static bool TryShowAllData(this _Worksheet ws)
        {
            try
            {
                ws.ShowAllData();
                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionWarn();
            }

            return false;
        }
        
        /// <summary>
        /// Reports only drawing-object protection. A null sheet or a read failure gives false.
        /// </summary>
        public static bool TryGetIsDrawingObjectsProtected(this _Worksheet ws)
        {
            try
            {
                return ws?.ProtectDrawingObjects == true;
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return false;
        }
        
        /// <summary>
        /// Does the same lookup as GetRange and differs only in the warning text that is logged.
        /// </summary>
        public static Range? GetCell(this _Worksheet sh, string addressOrName)
        {
            try
            {
                return sh.Range[addressOrName];
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("GetCell name=" + addressOrName);
            }

            return null;
        }
        
        /// <summary>
        /// Row and column are 1-based Cells indexes. An index out of range is logged as a warning
        /// and returns null.
        /// </summary>
        public static Range? GetCell(this _Worksheet sh, int rowIndex, int columnIndex)
        {
            try
            {
                return sh.Cells[rowIndex, columnIndex];
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"GetCell row={rowIndex}, column={columnIndex}");
            }

            return null;
        }
        
        /// <summary>
        /// Returns the circular reference that Excel reports for this sheet, or null if reading the
        /// property throws.
        /// </summary>
        public static Range? SafeGetCircularReference(this _Worksheet sh)
        {
            try
            {
                return sh.CircularReference;
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return null;
        }

        /// <summary>
        /// The cast throws if Parent is not a Workbook. That error is logged, and the method
        /// returns null.
        /// </summary>
        public static Workbook? TryGetParentWorkbook(this _Worksheet sh)
        {
            try
            {
                return (Workbook)sh.Parent;
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return null;
        }
        
        /// <summary>
        /// Unknown names return null without logging, as IsNameNotFound decides. Any other failure
        /// is logged before returning null.
        /// </summary>
        public static Name? TryGetNamedValue(this _Worksheet ws, string namedRange)
        {
            try
            {
                return ws.Names.Item(namedRange);
            }
            catch (Exception e)
            {
                if (!e.IsNameNotFound())
                {
                  e.LogExceptionError("TryGetNamedValue->Worksheet -> get value -> name=" + namedRange);  
                }
             }

            return null;
        }

        /// <summary>
        /// Reapplies the AutoFilter on every sheet in the collection. A failure on one sheet is
        /// logged as a warning and does not stop the loop. Returns true once the loop finishes,
        /// even if some sheets failed; returns false for a null collection or a failure outside the
        /// loop.
        /// </summary>
        public static bool ReapplyFilters(this Sheets sheets)
        {
            try
            {
                if (sheets == null)
                {
                    return false;
                }

                int count = sheets.Count;

                // The Sheets collection is 1-based, so i runs from 1 to Count inclusive.
                for (int i = 1; i <= count; i++)
                {
                    try
                    {
                        // The sheet is dynamic because the collection can hold sheets other than
                        // worksheets. A sheet without AutoFilter throws, and the catch below
                        // handles it.
                        dynamic sheet = sheets[i];
                        if (sheet.AutoFilter != null)
                        {
                            sheet.AutoFilter.ApplyFilter();
                        }
                    }
                    catch (Exception e)
                    {
                        e.LogExceptionWarn();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }

            return false;
        }

        /// <summary>
        /// Returns the formula cells in the used range that evaluate to an error. SpecialCells
        /// throws when no cells match, and this or any other failure returns null without logging.
        /// </summary>
        public static Range? TryGetErrorCells(this _Worksheet ws)
        {
            try
            {
                return ws.UsedRange.SpecialCells(XlCellType.xlCellTypeFormulas, XlSpecialCellsValue.xlErrors);
            }
            catch 
            {
                return null;
            }
        }
    }
}
