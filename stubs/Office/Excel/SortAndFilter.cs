// Stands in for the Office host (Excel interop Sort, SortFields, SortField, Filters, Filter and the AutoFilter object): table sorting and value filters
// of the in-memory workbook. Not a rebuild of Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The sort of a table: Apply orders the data rows by the sort fields.</summary>
    public class Sort
    {
        private readonly ListObject _table;
        internal Sort(ListObject table) { _table = table; SortFields = new SortFields(); }

        public SortFields SortFields { get; }
        public XlYesNoGuess Header { get; set; } = XlYesNoGuess.xlYes;
        public bool MatchCase { get; set; }
        public XlSortOrientation Orientation { get; set; } = XlSortOrientation.xlSortColumns;
        public XlSortMethod SortMethod { get; set; } = XlSortMethod.xlPinYin;

        /// <summary>Sorts the table's data rows, stable, as Excel orders values: numbers, then text, then TRUE/FALSE, blanks always last.</summary>
        public void Apply()
        {
            Area a = _table.Area;
            if (a.Rows < 3 || SortFields.Count == 0) return;
            var sheet = _table.Sheet;
            if (sheet.ProtectContents && !sheet.Protection.AllowSorting) throw A1.Fail("The cell or chart you're trying to change is on a protected sheet.");
            var keys = SortFields.Fields.OrderBy(f => f.Priority).Select(f => (col: ((SheetRange)f.Key).First.C1, desc: f.Order == XlSortOrder.xlDescending)).ToList();
            var rows = Enumerable.Range(a.R1 + 1, a.Rows - 1)
                .Select(r => (row: r, cells: Enumerable.Range(a.C1, a.Cols).Select(c => sheet.Grid.Get(r, c)?.Clone()).ToArray())).ToList();
            var comparer = StringComparer.Create(CultureInfo.InvariantCulture, !MatchCase);
            int Compare((int row, Cell[] cells) x, (int row, Cell[] cells) y)
            {
                foreach (var (col, desc) in keys)
                {
                    object vx = x.cells[col - a.C1]?.Value, vy = y.cells[col - a.C1]?.Value;
                    int rx = Rank(vx), ry = Rank(vy);
                    if (rx == 9 || ry == 9) { if (rx != ry) return rx.CompareTo(ry); continue; }
                    int c = rx != ry ? rx.CompareTo(ry) : rx == 0 ? Num(vx).CompareTo(Num(vy)) : rx == 1 ? comparer.Compare(A1.Text(vx), A1.Text(vy)) : Num(vx).CompareTo(Num(vy));
                    if (c != 0) return desc ? -c : c;
                }
                return x.row.CompareTo(y.row);
            }
            var sorted = rows.ToList();
            sorted.Sort(Compare);
            for (int i = 0; i < sorted.Count; i++)
            {
                int to = a.R1 + 1 + i;
                for (int j = 0; j < a.Cols; j++)
                {
                    var cell = sorted[i].cells[j];
                    if (cell?.Formula != null) cell.Formula = A1.ShiftFormula(cell.Formula, to - sorted[i].row, 0);
                    sheet.Grid.Set(to, a.C1 + j, cell);
                }
            }
        }

        private static int Rank(object v) => v == null ? 9 : v is double || v is DateTime ? 0 : v is string ? 1 : v is bool ? 2 : 3;
        private static double Num(object v) => v is DateTime d ? d.ToOADate() : v is bool b ? (b ? 1 : 0) : Convert.ToDouble(v, CultureInfo.InvariantCulture);
    }

    public class SortFields : IEnumerable
    {
        internal readonly List<SortField> Fields = new List<SortField>();
        internal SortFields() { }
        public int Count => Fields.Count;
        public SortField this[object Index] => Fields.ElementAtOrDefault(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1) ?? throw A1.BadIndex(Convert.ToString(Index));
        public void Clear() => Fields.Clear();

        public SortField Add(Range Key, XlSortOn SortOn = XlSortOn.xlSortOnValues, object Order = null, object CustomOrder = null, object DataOption = null)
        {
            var f = new SortField
            {
                Key = Key,
                SortOn = SortOn,
                Order = A1.IsMissing(Order) ? XlSortOrder.xlAscending : (XlSortOrder)Convert.ToInt32(Order, CultureInfo.InvariantCulture),
                CustomOrder = A1.IsMissing(CustomOrder) ? null : CustomOrder,
                DataOption = A1.IsMissing(DataOption) ? XlSortDataOption.xlSortNormal : (XlSortDataOption)Convert.ToInt32(DataOption, CultureInfo.InvariantCulture),
                Priority = Fields.Count + 1
            };
            Fields.Add(f);
            return f;
        }

        public IEnumerator GetEnumerator() => Fields.ToList().GetEnumerator();
    }

    public class SortField
    {
        internal SortField() { }
        public Range Key { get; internal set; }
        public XlSortOn SortOn { get; set; }
        public XlSortOrder Order { get; set; }
        public dynamic CustomOrder { get; set; }
        public XlSortDataOption DataOption { get; set; }
        public int Priority { get; set; }
        /// <summary>Only colour and icon sorts carry a value; a value sort gives null.</summary>
        public dynamic SortOnValue => null;
    }

    public class Filters : IEnumerable
    {
        internal readonly List<Filter> List = new List<Filter>();
        internal Filters() { }
        public int Count => List.Count;
        public Filter this[int Index] => List.ElementAtOrDefault(Index - 1) ?? throw A1.BadIndex(Index.ToString(CultureInfo.InvariantCulture));
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    /// <summary>The filter of one column of an AutoFilter.</summary>
    public class Filter
    {
        internal Filter(AutoFilterStandIn parent) { Parent = parent; }
        public dynamic Parent { get; }
        public bool On { get; internal set; }
        public dynamic Criteria1 { get; internal set; }
        public dynamic Criteria2 { get; internal set; }
        public XlAutoFilterOperator Operator { get; internal set; } = XlAutoFilterOperator.xlAnd;
        public int Count => !On ? 0 : Criteria1 is Array a ? a.Length : Criteria2 != null ? 2 : 1;
    }
}

namespace OfficeStandIn
{
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Excel's AutoFilter object (its interop type is the project's own): filter criteria per column of a range;
    /// the data rows that do not match are hidden.
    /// </summary>
    public sealed class AutoFilterStandIn
    {
        private readonly Func<SheetRange> _range;
        private readonly Filters _filters = new Filters();

        internal AutoFilterStandIn(Func<SheetRange> range) { _range = range; }
        internal AutoFilterStandIn(SheetRange range) { _range = () => range; }

        public Range Range => _range();

        public Filters Filters
        {
            get
            {
                int cols = _range().First.Cols;
                while (_filters.List.Count < cols) _filters.List.Add(new Filter(this));
                if (_filters.List.Count > cols) _filters.List.RemoveRange(cols, _filters.List.Count - cols);
                return _filters;
            }
        }

        internal void Set(int field, object c1, XlAutoFilterOperator op, object c2)
        {
            var filters = Filters;
            if (field < 1 || field > filters.Count) throw A1.Fail("AutoFilter method of Range class failed");
            var f = filters[field];
            if (A1.IsMissing(c1)) { f.On = false; f.Criteria1 = null; f.Criteria2 = null; }
            else
            {
                f.On = true;
                f.Operator = op;
                f.Criteria1 = c1 is Array arr ? arr.Cast<object>().Select(x => "=" + A1.Text(x).TrimStart('=')).ToArray() : c1;
                f.Criteria2 = A1.IsMissing(c2) ? null : c2;
            }
            ApplyFilter();
        }

        /// <summary>Shows the data rows that match every filter that is on and hides the others.</summary>
        public void ApplyFilter()
        {
            var r = _range();
            Area a = r.First;
            var filters = Filters.List;
            for (int row = a.R1 + 1; row <= a.R2; row++)
            {
                bool show = true;
                for (int j = 0; j < filters.Count && show; j++)
                    if (filters[j].On) show = Matches(r.Sheet.Grid.Get(row, a.C1 + j)?.Value, filters[j]);
                var line = r.Sheet.Grid.Row(row, !show);
                line.Hidden = !show;
            }
        }

        public void ShowAllData()
        {
            foreach (var f in Filters.List) { f.On = false; f.Criteria1 = null; f.Criteria2 = null; }
            ApplyFilter();
        }

        private static bool Matches(object value, Filter f)
        {
            string text = A1.Text(value);
            if (f.Operator == XlAutoFilterOperator.xlFilterValues)
            {
                IEnumerable<object> wanted = f.Criteria1 is Array arr ? arr.Cast<object>() : new object[] { f.Criteria1 };
                return wanted.Any(w => string.Equals(A1.Text(w).TrimStart('='), text, StringComparison.OrdinalIgnoreCase));
            }
            bool m1 = Criterion(text, value, f.Criteria1);
            if (f.Criteria2 == null) return m1;
            bool m2 = Criterion(text, value, f.Criteria2);
            return f.Operator == XlAutoFilterOperator.xlOr ? m1 || m2 : m1 && m2;
        }

        /// <summary>One criterion such as "=x", "&lt;&gt;x", "&gt;5" or "=a*" (wildcards * and ?).</summary>
        private static bool Criterion(string text, object value, object criterion)
        {
            string c = A1.Text(criterion);
            var m = Regex.Match(c, @"^(<>|>=|<=|=|>|<)?(.*)$");
            string op = m.Groups[1].Value == "" ? "=" : m.Groups[1].Value, operand = m.Groups[2].Value;
            bool numeric = double.TryParse(operand, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) && value is double;
            int cmp = numeric ? ((double)value).CompareTo(n) : string.Compare(text, operand, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return numeric ? cmp == 0 : Like(text, operand);
                case "<>": return numeric ? cmp != 0 : !Like(text, operand);
                case ">": return cmp > 0;
                case "<": return cmp < 0;
                case ">=": return cmp >= 0;
                default: return cmp <= 0;
            }
        }

        private static bool Like(string text, string pattern) =>
            Regex.IsMatch(text, "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
    }
}
