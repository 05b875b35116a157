/*
 * Captures a table's sort fields as a list of SortOption snapshots and later rebuilds the sort
 * from them. GetSortOptions identifies each field by its key's address and by the text of its
 * key's first cell. ApplySortOptions keeps only the fields whose column name still matches a list
 * column, re-adds them against the parent sheet and applies the sort. Both methods catch and log
 * exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions
{
    public class SortOption
    {
        public XlSortOn XlSortOn { get; set; }
        public object SortOnValue { get; set; }
        public XlSortOrder XlSortOrder { get; set; }
        public object CustomOrder { get; set; }
        public int Priority { get; set; }
        public XlSortDataOption XlSortDataOption { get; set; }
        public string Address { get; set; }
        public string ColumnName { get; set; }

        public void Dump()
        {
            LogHelper.Info($"XlSortOn={XlSortOn} SortOnValue={SortOnValue} XlSortOrder={XlSortOrder} CustomOrder={CustomOrder} Priority={Priority} XlSortDataOption={XlSortDataOption} Address={Address} ColumnName={ColumnName}");
        }
    }

    public class SortOptions : List<SortOption>
    {
    }

    public static class SortExtensions
    {
        /// <summary>
        /// Any exception from reading SortOnValue is swallowed and returned as null, so one
        /// unreadable field does not stop GetSortOptions.
        /// </summary>
        public static object SafeSortOnValue(this SortField sortField)
        {
            try
            {
                return sortField.SortOnValue;
            }
            catch
            {

            }

            return null;
        }

        public static SortOptions GetSortOptions(this ListObject listObject)
        {
            SortOptions options = new SortOptions();
            try
            {
                // A null table, or one without a Sort object, yields an empty list, never null.
                if (listObject?.Sort == null)
                {
                    return options;
                }

                foreach (SortField sortField in listObject.Sort.SortFields)
                {
                    string address = sortField.Key.TryGetAddress();
                    string columnName = "";
                    Range header = null;
                    try
                    {
                        // FirstCell is tried first; if it throws or returns null, the 1-based COM
                        // indexer Key[1], the top-left cell, is the fallback.
                        header = sortField.Key.FirstCell();
                    }
                    catch
                    {

                    }

                    if (header == null)
                    {
                        try
                        {
                            header = sortField.Key[1];
                        }
                        catch
                        {

                        }
                    }

                    // A field whose header cell can't be read is logged and left out, so the list
                    // may be shorter than SortFields.
                    if (header == null)
                        {
                        LogHelper.Error("Can't get the column name");
                        continue;
                        }
                    // A header or first key cell that holds a number or a date is read as text.
                    columnName = Convert.ToString(header.Value);
                    LogHelper.Info($"Sort columnName={columnName}, address={address}");
                    SortOption option = new SortOption
                    {
                        CustomOrder = sortField.CustomOrder,
                        Priority = sortField.Priority,
                        SortOnValue = sortField.SafeSortOnValue(),
                        XlSortDataOption = sortField.DataOption,
                        XlSortOn = sortField.SortOn,
                        XlSortOrder = sortField.Order,
                        Address = address,
                        ColumnName = columnName
                    };
                    option.Dump();
                    options.Add(option);
                }
            }
            catch (Exception e)
            {
                // An exception partway through returns the options collected so far.
                e.LogExceptionWarn();
            }

            return options;
        }

        public static void ApplySortOptions(this ListObject listObject, SortOptions options)
        {
            try
            {
                Worksheet parent = listObject.SafeGetParentSheet();
                // Add appends, so the old fields are cleared first to keep them from staying ahead
                // of the restored ones.
                listObject.Sort.SortFields.Clear();
                foreach (SortOption option in options)
                {
                    // Options whose ColumnName no longer names a list column are skipped.
                    if (listObject.ListColumns.GetListColumn(option.ColumnName) != null)
                    {
                        // The saved address is resolved on the table's parent sheet, so it must be
                        // a string that sheet's Range accepts.
                        Range address = parent.Range[option.Address];
                        // Only the order and the custom order come from the option. SortOn and
                        // DataOption are fixed, and Priority and SortOnValue are unused, because
                        // fields are added in list order.
                        listObject.Sort.SortFields.Add(
                            address,
                            XlSortOn.xlSortOnValues,
                            option.XlSortOrder,
                            option.CustomOrder,
                            XlSortDataOption.xlSortNormal);
                        
                    }

                }
                // The sort treats the first row as a header, ignores case and sorts top to bottom.
                listObject.Sort.Header = XlYesNoGuess.xlYes;
                listObject.Sort.MatchCase = false;
                listObject.Sort.Orientation = XlSortOrientation.xlSortColumns;
                listObject.Sort.SortMethod = XlSortMethod.xlPinYin;
                listObject.Sort.Apply();
            }
            catch (Exception e)
            {
                e.LogExceptionError();
            }
        }
    }
}
