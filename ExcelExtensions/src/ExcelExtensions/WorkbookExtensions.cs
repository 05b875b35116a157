/*
 * Extension methods on an Excel interop Workbook that wrap common COM work: closing and saving,
 * finding or creating sheets, and looking up tables, names and charts. They also refresh data and
 * calculation. Many of them catch and log every exception and return null, false or an empty
 * result rather than throw. Sheet lookups in GetOrCreateSheet and GetSheet pass through
 * ReacquireIfStaleProxy, which uses IsComProxy to spot a sheet that came back as a cross-apartment
 * proxy from a workbook that is not one. TryForceFullCalculation and
 * TryRestoreForceFullCalculation are meant as a pair: the first hands back the old setting for the
 * second to put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions
{
    public static class WorkbookExtensions
    {
        /// <summary>
        /// Standard COM dispatch bad-index HResult; TryGetWorksheetByName uses it to tell a missing
        /// sheet, logged only at debug level, from other failures.
        /// </summary>
        private const int DISP_E_BADINDEX = -2147352565;
        /// <summary>
        /// The only HResult TryGetNamedValue retries on; any other error ends the lookup at once.
        /// </summary>
        private const int VBA_E_IGNORE = -2146777998;

        /// <summary>
        /// IID of IClientSecurity, which COM proxies expose and direct objects do not; IsComProxy
        /// queries for it.
        /// </summary>
        private static readonly Guid IID_IClientSecurity = new Guid("0000013D-0000-0000-C000-000000000046");

        /// <summary>
        /// Returns true only when a non-null workbook was closed and its wrapper released; false
        /// for null or for any logged failure. The caller must not use wb after a true result.
        /// </summary>
        public static bool CloseAndClean(this Workbook wb)
        {
            try
            {
                if (wb != null)
                {
                    // Closes without saving, so unsaved changes are discarded.
                    wb.Close(false);
                    MarshalHelpers.ReleaseComObject(wb);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "CloseAndClean", null, true);
            }
            return false;
        }

        /// <summary>
        /// Finds the copy by snapshotting the worksheets before Copy and taking the first worksheet
        /// not in that set afterwards. If none is found it falls back to the position just after
        /// insertAfter. The result is renamed and made either visible or very hidden. Exceptions
        /// are not caught here.
        /// </summary>
        public static _Worksheet CopyWorksheet(this Workbook wb, _Worksheet sheetToCopy, _Worksheet insertAfter, string name, bool visible)
        {
            // Read before copying so the fallback lookup and the log use the position insertAfter
            // had when the copy was placed after it.
            int insertAfterIndex = insertAfter.Index;
            LogHelper.Info(string.Format("Copying worksheet {0} with index {1} and setting after {2} with index {3}", sheetToCopy.Name, sheetToCopy.Index, insertAfter.Name, insertAfterIndex));

            HashSet<_Worksheet> existingSheets = new HashSet<_Worksheet>();
            foreach (_Worksheet sheet in wb.Worksheets)
            {
                existingSheets.Add(sheet);
            }

            // The copy is made while the source is only hidden, and the source's very-hidden state
            // is restored straight after.
            if (sheetToCopy.Visible == XlSheetVisibility.xlSheetVeryHidden)
            {
                sheetToCopy.Visible = XlSheetVisibility.xlSheetHidden;
                sheetToCopy.Copy(Type.Missing, insertAfter);
                sheetToCopy.Visible = XlSheetVisibility.xlSheetVeryHidden;
            }
            else
            {
                sheetToCopy.Copy(Type.Missing, insertAfter);
            }

            _Worksheet newSheet = null;
            foreach (_Worksheet sheet in wb.Worksheets)
            {
                if (!existingSheets.Contains(sheet))
                {
                    newSheet = sheet;
                    LogHelper.Info(string.Format("Newly created sheet is at {0}, old name {1}", newSheet.Index, newSheet.Name));
                    break;
                }
            }
            existingSheets.Clear();

            if (newSheet == null)
            {
                // Example: insertAfter at index 3 means the copy is expected at index 4.
                LogHelper.Warn(string.Format("Trying to get new sheet by index {0}", insertAfterIndex + 1));
                newSheet = wb.Worksheets[insertAfterIndex + 1];
            }

            newSheet.Name = name;
            // The copy is never left merely hidden, whatever the source's state was.
            newSheet.Visible = visible ? XlSheetVisibility.xlSheetVisible : XlSheetVisibility.xlSheetVeryHidden;
            return newSheet;
        }

        /// <summary>
        /// Interop collections are 1-based, so index 1 is the first worksheet.
        /// </summary>
        public static _Worksheet GetFirstWorksheet(this Workbook wb)
        {
            return wb.Worksheets[1];
        }

        /// <summary>
        /// Returns the existing style if the lookup succeeds. A failed lookup is taken as missing,
        /// and the style is added. Null only when adding fails too.
        /// </summary>
        public static Style AddOrGetStyle(this Workbook wb, string newName)
        {
            Style style = null;
            try
            {
                style = wb.Styles[newName];
            }
            catch
            {
                try
                {
                    style = wb.Styles.Add(newName);
                }
                catch (Exception ex)
                {
                    ExceptionUtils.LogExceptionError(ex, "AddOrGetStyle", null, true);
                }
            }
            return style;
        }

        /// <summary>
        /// Reports workbook structure protection only, not sheet protection; false for null or on a
        /// logged error.
        /// </summary>
        public static bool IsProtected(this Workbook wb)
        {
            try
            {
                if (wb == null)
                {
                    return false;
                }
                return wb.ProtectStructure;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "IsProtected", null, true);
            }
            return false;
        }

        public static _Worksheet GetLastSheet(this Workbook wb)
        {
            // Because indexing is 1-based, Count is the index of the last worksheet.
            return wb.Worksheets[wb.Worksheets.Count];
        }

        /// <summary>
        /// Returns (table name, sheet name) pairs for every table whose name contains containsName,
        /// ignoring case. A sheet whose tables cannot be read is logged and skipped. Null is
        /// returned only if walking the worksheets itself fails.
        /// </summary>
        public static HashSet<KeyValuePair<string, string>> GetListObjectsNameContains(this Workbook wb, string containsName)
        {
            HashSet<KeyValuePair<string, string>> result = new HashSet<KeyValuePair<string, string>>();
            try
            {
                foreach (_Worksheet sheet in wb.Worksheets)
                {
                    try
                    {
                        foreach (ListObject listObject in sheet.ListObjects)
                        {
                            string listName = listObject.Name;
                            KeyValuePair<string, string> pair = new KeyValuePair<string, string>(listName, sheet.Name);
                            if (!result.Contains(pair) && StringUtils.ContainsNoCase(listName, containsName))
                            {
                                result.Add(pair);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionUtils.LogExceptionWarn(ex, "GetListObjectsNameContains->OverSheets", null, true);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "GetListObjectsNameContains", null, true);
            }
            return null;
        }

        /// <summary>
        /// Searches firstSheet first when it is given, then every worksheet in order, and returns
        /// the first table named name. A sheet that throws is logged and skipped. Null if no table
        /// matches.
        /// </summary>
        public static ListObject GetListObjectByName(this Workbook wb, string name, _Worksheet firstSheet = null)
        {
            try
            {
                ListObject listObject = firstSheet != null ? ListObjectExtensions.GetListObjectByName(firstSheet.ListObjects, name) : null;
                if (listObject != null)
                {
                    return listObject;
                }

                foreach (_Worksheet sheet in wb.Worksheets)
                {
                    try
                    {
                        listObject = ListObjectExtensions.GetListObjectByName(sheet.ListObjects, name);
                        if (listObject != null)
                        {
                            return listObject;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionUtils.LogExceptionWarn(ex, "GetListObjectByName->OverSheets", null, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "GetListObjectByName", null, true);
            }
            return null;
        }

        public static bool SaveAsWorkbook(this Workbook wb, string saveAsFileName)
        {
            try
            {
                LogHelper.Info("Saving as " + saveAsFileName);
                // xlNoChange keeps the workbook's current access mode while saving under the new
                // name.
                wb.SaveAs(saveAsFileName, AccessMode: XlSaveAsAccessMode.xlNoChange);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "SaveAsWorkbook", null, true);
            }
            return false;
        }

        public static bool SaveWorkbook(this Workbook wb)
        {
            try
            {
                wb.Save();
                return true;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "SaveWorkbook", null, true);
            }
            return false;
        }

        /// <summary>
        /// Collects the names of embedded charts on every worksheet, in sheet order. If walking the
        /// worksheets fails, the names gathered so far are returned.
        /// </summary>
        public static List<string> GetAllChartNames(this Workbook wb)
        {
            List<string> chartNames = new List<string>();
            try
            {
                foreach (Worksheet sheet in wb.Worksheets)
                {
                    // Each chart's name is read before it is selected, so a chart that cannot be
                    // selected (on a sheet that is not active, or hidden) is still listed. A
                    // failure is logged, and the rest are still collected.
                    foreach (ChartObject chart in (ChartObjects)sheet.ChartObjects())
                    {
                        try
                        {
                            chartNames.Add(chart.Name);
                            chart.Select();
                        }
                        catch (Exception ex)
                        {
                            ExceptionUtils.LogExceptionError(ex, "Get chart object.", null, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "GetAllChartNames", null, true);
            }
            return chartNames;
        }

        /// <summary>
        /// Defaults to 3 attempts, 50 ms apart.
        /// </summary>
        public static Name TryGetNamedValue(this Workbook wb, string namedRange)
        {
            return wb.TryGetNamedValue(namedRange, 3, 50);
        }

        /// <summary>
        /// Retries only while Excel reports VBA_E_IGNORE. A name-not-found error returns null
        /// without logging, and any other error is logged and returns null. With 3 attempts that
        /// always hit VBA_E_IGNORE, it tries, sleeps, tries, sleeps, tries, then logs a warning and
        /// returns null after 2 sleeps. A maxAttempts of 1 or less means no retry.
        /// </summary>
        public static Name TryGetNamedValue(this Workbook wb, string namedRange, int maxAttempts, int retryDelayMs)
        {
            int attempt = 1;
            while (true)
            {
                try
                {
                    return wb.Names.Item(namedRange);
                }
                catch (Exception ex)
                {
                    if (ExcelExceptions.IsNameNotFound(ex))
                    {
                        return null;
                    }
                    if (ex.HResult != VBA_E_IGNORE)
                    {
                        ExceptionUtils.LogExceptionError(ex, "TryGetNamedValue -> get value -> name=" + namedRange, null, true);
                        return null;
                    }
                    if (attempt >= maxAttempts)
                    {
                        ExceptionUtils.LogExceptionWarn(ex, string.Format("TryGetNamedValue -> get value dropped after {0} retries -> name={1}", attempt, namedRange), null, true);
                        return null;
                    }
                }
                Thread.Sleep(retryDelayMs);
                attempt++;
            }
        }

        /// <summary>
        /// True when any comma-separated piece of the name's RefersTo equals the range's full
        /// address exactly, in either address form. Example: "=Sheet1!$A$1,Sheet1!$B$2" splits into
        /// two pieces, and the first loses its leading '='. The comparison is ordinal and
        /// case-sensitive. Any failure is logged and gives false.
        /// </summary>
        public static bool DoesRangeExistsInNameRange(this Workbook workbook, string namedRangeName, Range range)
        {
            try
            {
                Name name = workbook.TryGetNamedValue(namedRangeName);
                if (name == null)
                {
                    return false;
                }

                // Two forms, with and without apostrophes around the sheet name, so that either
                // spelling in RefersTo can match.
                string rangeFullAddressWithApostrophe = RangeExtensions.TryGetFullAddressWithoutExcelName(range, true, false);
                string rangeFullAddress = RangeExtensions.TryGetFullAddressWithoutExcelName(range, false, false);
                if (string.IsNullOrWhiteSpace(rangeFullAddressWithApostrophe) || string.IsNullOrWhiteSpace(rangeFullAddress))
                {
                    return false;
                }

                string refersTo = name.RefersTo;
                if (string.IsNullOrWhiteSpace(refersTo))
                {
                    return false;
                }

                // Leading '=' is trimmed from each piece, but only the first piece of a RefersTo
                // carries one.
                return refersTo.Split(',').Any(rn =>
                {
                    if (string.IsNullOrWhiteSpace(rn))
                    {
                        return false;
                    }
                    string address = rn.TrimStart('=').Trim();
                    return address == rangeFullAddressWithApostrophe || address == rangeFullAddress;
                });
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "DoesRangeExistsInNameRange Failed! namedRange = " + namedRangeName, null, true);
                return false;
            }
        }

        /// <summary>
        /// Looks for a sheet-scoped name on each worksheet in order and returns the first hit.
        /// Name-not-found errors are silent, other errors are logged, and the search goes on. Null
        /// if no sheet has the name.
        /// </summary>
        public static Name TryGetNamedValueFromWorksheet(this Workbook wb, string namedRange)
        {
            foreach (object sheet in wb.Worksheets)
            {
                try
                {
                    Name name = AppExtensions.AsWorksheet(sheet).Names.Item(namedRange);
                    if (name != null)
                    {
                        return name;
                    }
                }
                catch (Exception ex)
                {
                    if (!ExcelExceptions.IsNameNotFound(ex))
                    {
                        ExceptionUtils.LogExceptionError(ex, "TryGetNamedValue -> get value -> name=" + namedRange, null, true);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A single lookup without the retry of TryGetNamedValue. Here a missing name is logged as
        /// an error too, and null is returned.
        /// </summary>
        public static string TryGetNamedValueAsString(this Workbook wb, string namedRange)
        {
            try
            {
                Name name = wb.Names.Item(namedRange);
                if (name != null)
                {
                    return name.Value;
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "TryGetNamedValueAsString -> get value -> name=" + namedRange, null, true);
            }
            return null;
        }

        /// <summary>
        /// Same as GetOrCreateSheet, then selects the result.
        /// </summary>
        public static Worksheet GetOrCreateAndSelectSheet(this Workbook wb, string name, bool hide = false, bool veryhide = false, Worksheet sheetToCopy = null)
        {
            Worksheet sheet = wb.GetOrCreateSheet(name, hide, veryhide, sheetToCopy);
            WorksheetExtensions.SafeSelect(sheet);
            return sheet;
        }

        /// <summary>
        /// Looks the sheet up by name and re-acquires it if it is a stale proxy. If it does not
        /// exist, the method appends a blank sheet, or a copy of sheetToCopy, at the end. It names
        /// the new sheet and hides it, and veryhide wins over hide. It then reselects the
        /// previously active sheet. An existing sheet is returned unchanged. Null is returned if
        /// creation fails. Exceptions from re-acquisition are not caught here.
        /// </summary>
        public static Worksheet GetOrCreateSheet(this Workbook wb, string name, bool hide = false, bool veryhide = false, Worksheet sheetToCopy = null)
        {
            Worksheet sheet = null;
            // Captured before adding because adding activates the new sheet. New sheets go after
            // the last one, so this index still points to the same sheet afterwards. Falls back to
            // 1 when there is no active sheet.
            dynamic activeSheetIndex = wb.ActiveSheet != null ? wb.ActiveSheet.Index : 1;

            try
            {
                // A missing sheet shows up as an exception, logged as a warning, and leaves sheet
                // null.
                sheet = wb.Sheets[name];
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "Sheet " + name + " does not exists.", null, true);
            }

            if (sheet != null)
            {
                sheet = ReacquireIfStaleProxy(wb, sheet, name);
            }

            if (sheet == null)
            {
                try
                {
                    LogHelper.Info("Adding new sheet " + name);
                    if (sheetToCopy == null)
                    {
                        sheet = wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count]);
                    }
                    else
                    {
                        // Copy returns nothing, so the copy is taken to be the last sheet, where
                        // After placed it.
                        sheetToCopy.Copy(After: wb.Sheets[wb.Sheets.Count]);
                        sheet = wb.Sheets[wb.Sheets.Count];
                    }

                    sheet.Name = name;
                    if (veryhide)
                    {
                        sheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                    }
                    else if (hide)
                    {
                        sheet.Visible = XlSheetVisibility.xlSheetHidden;
                    }

                    try
                    {
                        // Moves selection back to the sheet that was active before the add.
                        wb.Sheets[activeSheetIndex].Select();
                    }
                    catch (Exception ex)
                    {
                        ExceptionUtils.LogExceptionWarn(ex, "Error selecting active sheet.", null, true);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionUtils.LogExceptionError(ex, "GetOrCreateSheet - Error creating new sheet!", null, true);
                }
            }
            return sheet;
        }

        public static Worksheet GetOrCreateVeryHiddenSheet(this Workbook wb, string name)
        {
            return wb.GetOrCreateSheet(name, false, true, null);
        }

        /// <summary>
        /// Null for a missing sheet, logged only at debug level. A failed re-acquisition is caught
        /// here as well.
        /// </summary>
        public static Worksheet GetSheet(this Workbook wb, string name)
        {
            Worksheet sheet = null;
            try
            {
                sheet = ReacquireIfStaleProxy(wb, wb.Sheets[name], name);
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionDebug(ex, "GetSheet - wanted name " + name, null, true);
            }
            return sheet;
        }

        /// <summary>
        /// Acts only when the sheet is a proxy and the workbook is not; otherwise it returns sh as
        /// given. In that case it fully releases the sheet's wrapper and fetches the sheet by name
        /// again. It throws if the fetch fails or the new sheet is still a proxy.
        /// </summary>
        private static Worksheet ReacquireIfStaleProxy(Workbook wb, Worksheet sh, string name)
        {
            if (sh == null || !IsComProxy(sh) || IsComProxy(wb))
            {
                return sh;
            }

            LogHelper.Warn("Sheet " + name + " came back as a cross-apartment proxy on a direct workbook; re-acquiring");
            // Drops every reference held by the runtime wrapper, so the caller's old sh is
            // unusable after this point.
            Marshal.FinalReleaseComObject(sh);

            Worksheet reacquired;
            try
            {
                reacquired = (Worksheet)wb.Sheets[name];
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Sheet " + name + " could not be re-acquired after releasing its stale proxy", null, true);
                throw;
            }

            if (IsComProxy(reacquired))
            {
                throw new InvalidOperationException("Sheet " + name + " is still a cross-apartment proxy after re-acquiring; refusing to use it");
            }

            LogHelper.Info("Sheet " + name + " re-acquired, proxy=False");
            return reacquired;
        }

        /// <summary>
        /// True when obj is a COM object whose IUnknown answers QueryInterface for IClientSecurity
        /// with S_OK (0). Null, non-COM objects and any exception give false.
        /// </summary>
        private static bool IsComProxy(object obj)
        {
            if (obj == null || !Marshal.IsComObject(obj))
            {
                return false;
            }

            IntPtr unknown = IntPtr.Zero;
            IntPtr clientSecurity = IntPtr.Zero;
            try
            {
                unknown = Marshal.GetIUnknownForObject(obj);
                Guid iid = IID_IClientSecurity;
                return Marshal.QueryInterface(unknown, ref iid, out clientSecurity) == 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Both pointers carry a reference added by GetIUnknownForObject or by a successful
                // QueryInterface, so each is released here on every path.
                if (clientSecurity != IntPtr.Zero)
                {
                    Marshal.Release(clientSecurity);
                }
                if (unknown != IntPtr.Zero)
                {
                    Marshal.Release(unknown);
                }
            }
        }

        /// <summary>
        /// Returns the old value for the caller to pass to TryRestoreForceFullCalculation. Null
        /// means the setting failed and there is nothing to restore.
        /// </summary>
        public static bool? TryForceFullCalculation(this Workbook wb)
        {
            try
            {
                bool previousValue = wb.ForceFullCalculation;
                wb.ForceFullCalculation = true;
                LogHelper.Info(string.Format("ForceFullCalculation set to true (was {0})", previousValue));
                return previousValue;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "TryForceFullCalculation", null, true);
                return null;
            }
        }

        /// <summary>
        /// Writes back the value TryForceFullCalculation returned; failures are logged only.
        /// </summary>
        public static void TryRestoreForceFullCalculation(this Workbook wb, bool previousValue)
        {
            try
            {
                wb.ForceFullCalculation = previousValue;
                LogHelper.Info(string.Format("ForceFullCalculation restored to {0}", previousValue));
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "TryRestoreForceFullCalculation", null, true);
            }
        }

        public static void TryRefreshAll(this Workbook wb)
        {
            try
            {
                // Refreshes every data source in the workbook; errors are logged only.
                wb.RefreshAll();
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "TryRefreshAll", null, true);
            }
        }

        /// <summary>
        /// Cancellation is checked only between sheets, and each sheet's pivot refresh is done by
        /// the worksheet extension.
        /// </summary>
        public static void TryRefreshPivotsByListName(this Workbook wb, string includeName, string excludeName, CommonExcelObjects.ProgressTick progressTick, CancellationToken cts)
        {
            foreach (_Worksheet sheet in wb.Worksheets)
            {
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                WorksheetExtensions.TryRefreshPivotsByListName(sheet, includeName, excludeName, progressTick, cts);
            }
        }

        /// <summary>
        /// Adds one entry per worksheet whose circular-reference query returns a range, holding
        /// that cell's address and the sheet name. Empty when no sheet has one.
        /// </summary>
        public static ExcelCellReferences SheetsWithCircularReferences(this Workbook wb)
        {
            ExcelCellReferences references = new ExcelCellReferences();
            foreach (_Worksheet sheet in wb.Worksheets)
            {
                Range circularReference = WorksheetExtensions.SafeGetCircularReference(sheet);
                if (circularReference != null)
                {
                    references.Add(new ExcelCellReference
                    {
                        Cell = RangeExtensions.TryGetAddress(circularReference),
                        Sheet = sheet.Name
                    });
                }
            }
            return references;
        }

        /// <summary>
        /// Refreshes each connection whose name contains name, ignoring case. A failed refresh is
        /// logged and the loop goes on. Cancellation is checked before each connection, so a
        /// refresh already running is not interrupted.
        /// </summary>
        public static void TryRefreshConnectionsByListName(this Workbook wb, string name, CancellationToken cts)
        {
            try
            {
                foreach (WorkbookConnection connection in wb.Connections)
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }

                    string connectionName = connection.Name;
                    if (StringUtils.ContainsNoCase(connectionName, name))
                    {
                        try
                        {
                            LogHelper.Info("Refresh connection " + connectionName);
                            connection.Refresh();
                        }
                        catch (Exception ex)
                        {
                            ExceptionUtils.LogExceptionError(ex, "Error in connection refresh " + connectionName, null, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "TryRefreshConnectionsByListName", null, true);
            }
        }

        /// <summary>
        /// Asks each worksheet's tables to delete the one called name; errors are handled by the
        /// table extension.
        /// </summary>
        public static void TryDeleteTableByName(this Workbook wb, string name)
        {
            foreach (_Worksheet sheet in wb.Worksheets)
            {
                ListObjectExtensions.SafeDeleteObjectByName(sheet.ListObjects, name);
            }
        }

        /// <summary>
        /// A missing sheet throws on lookup and is logged as a warning, with nothing deleted.
        /// </summary>
        public static void TryDeleteSheetByName(this Workbook wb, string name)
        {
            try
            {
                Worksheet sheet = wb.Worksheets[name];
                sheet?.Delete();
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "TryDeleteSheetByName", null, true);
            }
        }

        /// <summary>
        /// Tries "name 1", "name 2" and so on until no worksheet holds a pivot table by that name;
        /// a lookup that throws counts as free. Example: with "Sales 1" on sheet 2, sheet 1 throws
        /// and sets the candidate, then sheet 2 finds it, clears the candidate and breaks. "Sales
        /// 2" is then tried and returned.
        /// </summary>
        public static string GetUniquePivotTableName(this Workbook wb, string name)
        {
            int counter = 1;
            string uniqueName = null;
            while (true)
            {
                string candidate = string.Format("{0} {1}", name, counter);
                foreach (_Worksheet sheet in wb.Worksheets)
                {
                    try
                    {
                        if (sheet.PivotTables(candidate) != null)
                        {
                            uniqueName = null;
                            break;
                        }
                        uniqueName = candidate;
                    }
                    catch
                    {
                        uniqueName = candidate;
                    }
                }

                if (uniqueName != null)
                {
                    return uniqueName;
                }
                counter++;
            }
        }

        public static _Worksheet AddUniqueSheet(this Workbook wb, string baseName, _Worksheet after, bool addCounter = true)
        {
            Sheets sheets = wb.Sheets;
            // The sheet is added before naming, so GetNextSheetName sees it under its default
            // name.
            var newSheet = sheets.Add(After: after);
            newSheet.Name = ExcelExtensions.GetNextSheetName(sheets, baseName, addCounter);
            return newSheet;
        }

        public static string GetUniqueSheetName(this Workbook wb, string baseName, bool addCounter = true)
        {
            return ExcelExtensions.GetNextSheetName(wb.Sheets, baseName, addCounter);
        }

        /// <summary>
        /// Null when the sheet is missing, logged at debug level, or on any other logged error.
        /// Unlike GetSheet, it does no proxy check.
        /// </summary>
        public static Worksheet TryGetWorksheetByName(this Workbook wb, string worksheetName)
        {
            Worksheet sheet = null;
            try
            {
                sheet = wb.Sheets[worksheetName];
            }
            catch (Exception ex)
            {
                if (ex.HResult == DISP_E_BADINDEX)
                {
                    LogHelper.Debug("TryGetWorksheetByName: worksheet not found, name=" + worksheetName);
                }
                else
                {
                    ExceptionUtils.LogExceptionError(ex, "TryGetWorksheetByName", null, true);
                }
            }
            return sheet;
        }

        /// <summary>
        /// Names of all sheets in workbook order; a failure is logged and the list is returned as
        /// it stands.
        /// </summary>
        public static List<string> TryGetWorksheetsNames(this Workbook wb)
        {
            List<string> names = new List<string>();
            try
            {
                names.AddRange(wb.Sheets.Cast<object>().Select(sheet => AppExtensions.AsWorksheet(sheet).Name));
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "TryGetWorksheetsNames", null, true);
            }
            return names;
        }
    }
}
