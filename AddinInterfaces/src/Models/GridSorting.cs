/*
 * Grid values are compared as text so they can be sorted, with the rule chosen by the axis data
 * type and the optional Sorting setting. SortBase.Compare holds all the logic. StringValueSort
 * uses it directly as an IComparer<string>. WidgetTableFieldSort turns each field's Value into
 * text before calling it. For custom sorting, each subclass constructor builds the rank list once,
 * and CustomCompare then orders values by their position in it.
 */
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.WinUtils.Win32;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Models
{
    public abstract class SortBase
    {
        /// <summary>
        /// May be null; Compare then uses the default ascending order for the axis type.
        /// </summary>
        protected Sorting _sorting;
        protected DataType _axisType;
        /// <summary>
        /// Month names and abbreviations in calendar order, with placeholder entries first. For
        /// dateString sorting, a month's rank is the index of its first match here, so each
        /// spelling ranks after every spelling of the months before it.
        /// </summary>
        protected readonly List<string> _monthsVals = new List<string> {
            "[null]",
            "[null]",
            "[blank]",
            "[blank]",
            "January",
            "Jan",
            "Ja",
            "February",
            "Feb",
            "Fe",
            "March",
            "Mar",
            "Mr",
            "April",
            "Apr",
            "Ap",
            "Al",
            "May",
            "May",
            "Ma",
            "June",
            "Jun",
            "Jn",
            "July",
            "Jul",
            "Jl",
            "August",
            "Aug",
            "Au",
            "September",
            "Sept",
            "Sep",
            "Sp",
            "Se",
            "October",
            "Oct",
            "Oc",
            "November",
            "Nov",
            "No",
            "December",
            "Dec",
            "De"
        };
        /// <summary>
        /// Filled only for custom sorting: the configured values first, then the other known
        /// values. A value's index in this list is its rank.
        /// </summary>
        protected List<string> _customSortMissingValues = new List<string>();
        public SortBase(Sorting sorting, DataType axisType)
        {
            _sorting = sorting;
            _axisType = axisType;

        }
        /// <summary>
        /// Returns negative, zero or positive, as IComparer does. Axis types that are neither
        /// string nor numeric, and numeric axes with an unmatched sort type, return 0, so the pair
        /// counts as equal.
        /// </summary>
        public virtual int Compare(string val1, string val2)
        {
            if (_axisType == DataType.STRING)
            {
                // StrCmpLogicalW compares runs of digits as numbers, so "Item 2" sorts before
                // "Item 10".
                if (_sorting == null || _sorting.SortType == Sorting.SortingType.alphabetical)
                    return ShlWapi.StrCmpLogicalW(val1, val2);
                
                // Swapping the arguments reverses the natural order.
                if (_sorting.SortType == Sorting.SortingType.largestToSmallest)
                    return ShlWapi.StrCmpLogicalW(val2, val1);

                if (_sorting.SortType == Sorting.SortingType.dateString)
                {
                    // Only an exact match on the whole value counts here, e.g. "Mar" gets the
                    // index of "Mar".
                    var monthVal1Index = _monthsVals.IndexOf(val1);
                    var monthVal2Index = _monthsVals.IndexOf(val2);

                    // If either value is not a bare month name, both are read as month-plus-year
                    // text and compared by year first, then by month.
                    if (monthVal1Index == -1 || monthVal2Index == -1)
                    {
                        // Two to four letters, then a hyphen or space, then a two- or four-digit
                        // year at the end. For example, "Mar-2023" gives the groups "Mar" and
                        // "2023".
                        var regex = @"([a-zA-Z]{2,4})(?:[-\s])(\d{2}|\d{4})$";
                        if (val1 == null)
                            return -1;

                        var val1Matches = Regex.Matches(val1, regex);
                        // A first value that doesn't match exactly once ranks lower.
                        if (val1Matches.Count != 1)
                            return -1;

                        if (val2 == null)
                            return -1;

                        var val2Matches = Regex.Matches(val2, regex);
                        // A parseable first value ranks above a second value that can't be parsed.
                        if (val2Matches.Count != 1)
                            return 1;

                        // Years compare as integers, so "Jan-2023" ranks after "Dec-2022" whatever
                        // the months.
                        int year1 = NumberUtils.ToIntOrZero(val1Matches[0].Groups[2].Value);
                        int year2 = NumberUtils.ToIntOrZero(val2Matches[0].Groups[2].Value);

                        if (year1 > year2)
                            return 1;
                        else if (year1 < year2)
                            return -1;

                        // With equal years, the month text is ranked through the month list. For
                        // example, "Mar-2023" against "Jan-2023" gives 1.
                        monthVal1Index = _monthsVals.IndexOf(val1Matches[0].Groups[1].Value);
                        monthVal2Index = _monthsVals.IndexOf(val2Matches[0].Groups[1].Value);
                    }

                    if (monthVal1Index > monthVal2Index)
                        return 1;
                    else if (monthVal1Index < monthVal2Index)
                        return -1;

                    return 0;
                }

                // The custom order applies only when configured values exist; otherwise natural
                // order is used.
                if (_sorting.SortType == Sorting.SortingType.custom && !_sorting.Values.IsNullOrEmpty())
                    return CustomCompare(val1, val2);

                return ShlWapi.StrCmpLogicalW(val1, val2);
            }
            else if (_axisType == DataType.INT || _axisType == DataType.NUMERIC || _axisType == DataType.PERCENT || _axisType == DataType.CURRENCY || _axisType == DataType.FLOAT)
            {
                // On numeric axes, the default order is ascending by the value parsed through
                // ToDecimalOrZero.
                if (_sorting == null || _sorting.SortType == Sorting.SortingType.alphabetical)
                {
                    if (val1.ToDecimalOrZero() > val2.ToDecimalOrZero())
                        return 1;
                    else if (val1.ToDecimalOrZero() < val2.ToDecimalOrZero())
                        return -1;

                    return 0;
                }

                if (_sorting.SortType == Sorting.SortingType.largestToSmallest)
                {
                    if (val1.ToDecimalOrZero() > val2.ToDecimalOrZero())
                        return -1;
                    else if (val1.ToDecimalOrZero() < val2.ToDecimalOrZero())
                        return 1;

                    return 0;
                }

                // Custom sorting with no configured values falls through to 0.
                if (_sorting.SortType == Sorting.SortingType.custom)
                    if (!_sorting.Values.IsNullOrEmpty())
                        return CustomCompare(val1, val2);
            }

            return 0;
        }

        /// <summary>
        /// Values are ranked by their index in _customSortMissingValues, with null looked up as
        /// ToStringOrEmpty's result. A value not in the list gets -1, so it ranks before every
        /// listed one. For example, configured ["High","Low"] with allValues ["Low","Mid","High"]
        /// gives the order High, Low, Mid.
        /// </summary>
        private int CustomCompare(string val1, string val2)
        {
            var indexVal1 = _customSortMissingValues.IndexOf(val1.ToStringOrEmpty());
            var indexVal2 = _customSortMissingValues.IndexOf(val2.ToStringOrEmpty());
            if (indexVal1 > indexVal2)
                return 1;
            else if (indexVal1 < indexVal2)
                return -1;

            return 0;
        }
    }

    public class StringValueSort : SortBase, IComparer<string>
    {
        public StringValueSort(Sorting sorting, DataType axisType, List<string> allValues) : base(sorting, axisType)
        {
            // The rank list is built once here, so any value absent from allValues gets index -1
            // in CustomCompare.
            if (sorting is not null && sorting.SortType == Sorting.SortingType.custom)
            {
                _customSortMissingValues.AddRange(_sorting.Values);
                // Except leaves out the configured values and any duplicates, and keeps the
                // remaining values in the order first seen.
                _customSortMissingValues.AddRange(allValues.Except(_sorting.Values));
            }
        }
    }

    public class WidgetTableFieldSort : SortBase, IComparer<WidgetTableField>
    {
        public WidgetTableFieldSort(Sorting sorting, DataType axisType, List<string> allValues) : base(sorting, axisType)
        {
            if (sorting is not null && sorting.SortType == Sorting.SortingType.custom)
            {
                _customSortMissingValues.AddRange(_sorting.Values);
                _customSortMissingValues.AddRange(allValues.Except(_sorting.Values));
            }
        }

        /// <summary>
        /// A null first argument ranks lower, and a null second one ranks higher.
        /// </summary>
        public int Compare(WidgetTableField val1, WidgetTableField val2)
        {
            if (val1 == null)
                return -1;
            if (val2 == null)
                return 1;

            // Values are compared through their ToString text, so numeric axes parse that text
            // back into decimals.
            return base.Compare(val1.Value.ToString(), val2.Value.ToString());
        }
    }
}
