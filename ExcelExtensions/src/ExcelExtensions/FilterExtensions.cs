/*
 * Saves the AutoFilter state of a table as FilterOption records and reapplies it to another table.
 * GetFilters walks the filters in order and records the operator, column name, address and
 * criteria of the active ones. ApplyFilterOptions then finds each active option's column by name
 * in the target table and calls AutoFilter on the table's range, so column order may differ
 * between the two tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Office.Interop.Excel;
using static Talvezo.DotNet.Utils.ExceptionUtils;

namespace ExcelExtensions
{
    /// <summary>
    /// Snapshot of one column's filter; for an inactive filter, only On is filled.
    /// </summary>
    public class FilterOption
    {
        public XlAutoFilterOperator AutoFilterOperator { get; set; }
        public bool On { get; set; }

        public string Address { get; set; }

        public string ColumnName { get; set; }

        public object Criterias { get; set; }

        /// <summary>
        /// Copies the criteria according to the filter's Count. A Count of 1 stores Criteria1, 2
        /// stores an object[] of Criteria1 and Criteria2, and more than 2 stores only Criteria1. A
        /// Count of 0 or less leaves Criterias unchanged.
        /// </summary>
        public void LoadCriterias(Filter f)
        {
            int count = f.Count;

            if (count == 1)
            {
                Criterias = f.Criteria1;
            }
            else if (count == 2)
            {
                var arr = new object[2];
                arr[0] = f.Criteria1;
                arr[1] = f.Criteria2;

                Criterias = arr;
            }
            else if (count > 2)
            {
                Criterias = f.Criteria1;
            }
        }
    }

    public class FilterOptions : List<FilterOption>
    {
        
    }

    public static class FilterExtensions
    {
        /// <summary>
        /// Returns an empty collection for a null table or a table without AutoFilter. Each filter
        /// is paired with the table column at the same 1-based position, counted by the loop. An
        /// exception ends the walk with a warning and returns the options collected so far.
        /// </summary>
        public static FilterOptions GetFilters(this ListObject list)
        {
            FilterOptions filterOptions = new FilterOptions();
            try
            {
                if (list?.AutoFilter == null)
                {
                    return filterOptions;
                }
                int column = 1;
                foreach (Filter f in list.AutoFilter.Filters)
                {
                    FilterOption filterOption = new FilterOption() { On = f.On };
                    var rng = (Range)f.Parent.Range;
                    var columnName = list.ListColumns[column].Name;
                    if (filterOption.On)
                    {
                        filterOption.AutoFilterOperator = f.Operator;
                        filterOption.ColumnName = columnName;
                        filterOption.Address = RangeExtensions.TryGetAddress(rng);
                        filterOption.LoadCriterias(f);
                    }

                    // Inactive filters are added too, so positions in the result still line up
                    // with the table's columns.
                    filterOptions.Add(filterOption);

                    column++;
                }
            }
            catch (Exception e)
            {
                e.LogExceptionWarn(nameof(GetFilters));
            }

            return filterOptions;
        }

        public static void ApplyFilterOptions(this ListObject list, FilterOptions options)
        {
            // Columns missing from the target table and options with no criteria are skipped
            // without any log.
            foreach (FilterOption option in options.Where(a => a.On))
            {
                var columnInNewTable = list.ListColumns.GetListColumn(option.ColumnName);
                if (columnInNewTable != null)
                {                    
                    LogHelper.Debug($"ApplyFilterOptions->name={columnInNewTable.Name}, adr={RangeExtensions.TryGetAddress(list.Range)}");
                    if (option.Criterias != null)
                    {
                        // Reapplies with the saved operator. Two criteria joined by and/or go back
                        // as Criteria1 and Criteria2; other operators take the criteria as read.
                        var pair = option.AutoFilterOperator == XlAutoFilterOperator.xlAnd || option.AutoFilterOperator == XlAutoFilterOperator.xlOr
                            ? option.Criterias as object[] : null;
                        // The field argument is the column's Index within the table. Missing.Value
                        // leaves Criteria2 unset, and the final true keeps the filter drop-down
                        // visible.
                        list.Range.AutoFilter(columnInNewTable.Index,
                            pair != null ? pair[0] : option.Criterias,
                            option.AutoFilterOperator, pair != null ? pair[1] : Missing.Value, true);
                    }
                }
            }
        }
    }
}
