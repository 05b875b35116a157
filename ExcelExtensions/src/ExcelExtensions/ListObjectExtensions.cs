/*
 * Wrappers over Excel table (ListObject) calls that catch and log any exception, mostly as
 * warnings, then return null or do nothing. Lookups by name go through the COM indexers, which
 * throw for an unknown name, and the helpers turn that into null. TryCopyPasteAsValuesForList
 * chains GetListObjectByName with a range helper, and SafeDeleteObjectByName hands the table it
 * finds to SafeDeleteListObject.
 */
using System;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Office.Interop.Excel;
using static Talvezo.DotNet.Utils.ExceptionUtils;

namespace ExcelExtensions
{
    public static class ListObjectExtensions
    {
        /// <summary>
        /// Returns null for a null collection or an unknown column name, discarding the indexer's
        /// exception without logging it. ApplyFilterOptions relies on this null to skip columns the
        /// target table lacks.
        /// </summary>
        public static ListColumn GetListColumn(this ListColumns listColumns, string name)
        {
            try
            {
                return listColumns?[name];
            }
            catch
            {
            }

            return null;
        }

        public static void ClearTableSort(this ListObject table)
        {
            try
            {
                LogHelper.Info("ClearTableSort");
                if (table != null)
                {
                    // Clearing SortFields removes the table's stored sort keys; a null table is a
                    // no-op.
                    table.Sort.SortFields.Clear();
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(ClearTableSort));
            }
        }

        public static void ClearTableFilters(this ListObject table)
        {
            try
            {
                LogHelper.Info("ClearTableFilters");
                if (table != null)
                {
                    // The null-conditional call skips a table that has no AutoFilter.
                    table.AutoFilter?.ShowAllData();
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(ClearTableFilters));
            }
        }

        public static void ReApplyTableFilter(this ListObject table)
        {
            try
            {
                LogHelper.Info("ReApplyTableFilter");
                if (table != null)
                {
                    // Reapplies the table's current AutoFilter criteria, so rows edited since
                    // filtering are shown or hidden again.
                    table.AutoFilter?.ApplyFilter();
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(ReApplyTableFilter));
            }
        }

        public static void SafeDeleteListObject(this ListObject list)
        {
            try
            {
                list.Delete();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(SafeDeleteListObject));
            }
        }

        public static void SafeRenameListObject(this ListObject list, string name)
        {
            try
            {
                list.Name = name;
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(SafeRenameListObject));
            }
        }

        /// <summary>
        /// An empty collection returns null before the indexer is touched. An unknown name throws
        /// inside the indexer; that exception is logged only at debug level and the method returns
        /// null.
        /// </summary>
        public static ListObject GetListObjectByName(this ListObjects list, string name)
        {
            try
            {
                if (list.Count == 0)
                {
                    return null;
                }

                return list[name];
            }
            catch (Exception ex)
            {
                ex.LogExceptionDebug(nameof(GetListObjectByName));
            }

            return null;
        }

        /// <summary>
        /// Does nothing on an empty collection. An unknown name throws in the indexer and is logged
        /// here, while a failing delete is logged inside SafeDeleteListObject.
        /// </summary>
        public static void SafeDeleteObjectByName(this ListObjects list, string name)
        {
            try
            {
                if (list.Count == 0)
                {
                    return;
                }

                SafeDeleteListObject(list[name]);
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(SafeDeleteObjectByName));
            }
        }

        /// <summary>
        /// A null list gives null without an exception. The explicit cast throws when the parent is
        /// not a Worksheet, which is logged and also gives null.
        /// </summary>
        public static Worksheet SafeGetParentSheet(this ListObject list)
        {
            try
            {
                return (Worksheet)list?.Parent;
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(SafeGetParentSheet));
            }

            return null;
        }

        public static void TryCopyPasteAsValuesForList(this ListObjects lists, string name)
        {
            try
            {
                LogHelper.Info($"TryCopyPasteAsValuesForList {name}");
                ListObject list = GetListObjectByName(lists, name);
                if (list == null)
                {
                    return;
                }

                // list.Range covers the header row as well as the data rows.
                list.Range.TryCopyPasteRangeAsValues();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryCopyPasteAsValuesForList));
            }
        }

        /// <summary>
        /// Indexes the row's cells with a single 1-based number counted left to right, so 1 is the
        /// table's first column in this row.
        /// </summary>
        public static Range GetListRowCell(this ListRow listRow, int cellIndex)
        {
            try
            {
                return listRow.Range.Cells[cellIndex];
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(GetListRowCell));
            }

            return null;
        }

        /// <summary>
        /// Appends a column at the right end of the table, since no position is given, then names
        /// it and hides or shows its whole worksheet column. If naming or hiding fails, the new
        /// column stays in the table but null is returned.
        /// </summary>
        public static ListColumn TryAddColumn(this ListColumns list, string name, bool hideColumn = false)
        {
            try
            {
                var col = list.Add(Type.Missing);
                col.Name = name;
                col.Range.EntireColumn.Hidden = hideColumn;
                return col;
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn(nameof(TryAddColumn));
            }
            return null;
        }
    }
}
