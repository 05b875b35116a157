// Stands in for the Office host (Excel): A1/R1C1 address and formula-reference helpers of the in-memory workbook. Not a rebuild of Excel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace OfficeStandIn
{
    /// <summary>A rectangle of cells, 1-based and inclusive; it moves when cells are inserted or deleted.</summary>
    internal sealed class Area
    {
        public int R1, C1, R2, C2;
        public Area(int r1, int c1, int r2, int c2)
        {
            R1 = Math.Min(r1, r2); R2 = Math.Max(r1, r2); C1 = Math.Min(c1, c2); C2 = Math.Max(c1, c2);
        }
        public int Rows => R2 - R1 + 1;
        public int Cols => C2 - C1 + 1;
        public long CellCount => (long)Rows * Cols;
        public bool IsEntireRows => C1 == 1 && C2 == A1.MaxCols;
        public bool IsEntireCols => R1 == 1 && R2 == A1.MaxRows;
        public bool Contains(int r, int c) => r >= R1 && r <= R2 && c >= C1 && c <= C2;
        public bool Contains(Area a) => a.R1 >= R1 && a.R2 <= R2 && a.C1 >= C1 && a.C2 <= C2;
        public Area Clone() => new Area(R1, C1, R2, C2);
        public static Area Intersect(Area a, Area b)
        {
            int r1 = Math.Max(a.R1, b.R1), r2 = Math.Min(a.R2, b.R2), c1 = Math.Max(a.C1, b.C1), c2 = Math.Min(a.C2, b.C2);
            return r1 <= r2 && c1 <= c2 ? new Area(r1, c1, r2, c2) : null;
        }

        /// <summary>
        /// Moves this area as Excel moves a reference when cells are inserted (count &gt; 0) or deleted (count &lt; 0)
        /// at index start along rows (or columns), across the band cross1..cross2. Returns false when the area was deleted whole.
        /// </summary>
        public bool Shift(bool rows, int start, int count, int cross1, int cross2)
        {
            int lo = rows ? R1 : C1, hi = rows ? R2 : C2;
            int x1 = rows ? C1 : R1, x2 = rows ? C2 : R2;
            if (x1 < cross1 || x2 > cross2) return true;
            if (count > 0)
            {
                if (lo >= start) { lo += count; hi += count; }
                else if (hi >= start) { hi += count; }
            }
            else
            {
                int n = -count, end = start + n - 1;
                if (hi < start) return true;
                if (lo > end) { lo -= n; hi -= n; }
                else if (lo >= start && hi <= end) return false;
                else
                {
                    int newLo = lo < start ? lo : start;
                    int newHi = hi > end ? hi - n : start - 1;
                    lo = newLo; hi = newHi;
                }
            }
            int max = rows ? A1.MaxRows : A1.MaxCols;
            lo = Math.Min(lo, max); hi = Math.Min(hi, max);
            if (rows) { R1 = lo; R2 = hi; } else { C1 = lo; C2 = hi; }
            return true;
        }
    }

    internal static class A1
    {
        public const int MaxRows = 1048576;
        public const int MaxCols = 16384;
        public const int HrAppError = unchecked((int)0x800A03EC);
        public const int HrBadIndex = unchecked((int)0x8002000B);

        public static COMException Fail(string msg) => new COMException(msg, HrAppError);
        public static COMException BadIndex(string what) => new COMException("Invalid index: " + what, HrBadIndex);

        public static bool IsMissing(object o) => o == null || o is System.Reflection.Missing;

        public static bool Flag(object o, bool dflt) => IsMissing(o) ? dflt : Convert.ToBoolean(o, CultureInfo.InvariantCulture);

        public static string ColName(int c)
        {
            var sb = new StringBuilder();
            while (c > 0) { int m = (c - 1) % 26; sb.Insert(0, (char)('A' + m)); c = (c - 1) / 26; }
            return sb.ToString();
        }

        public static int ColNumber(string letters)
        {
            int c = 0;
            foreach (char ch in letters.ToUpperInvariant()) c = c * 26 + (ch - 'A' + 1);
            return c;
        }

        public static string QuoteSheet(string name)
        {
            bool plain = Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") && !Regex.IsMatch(name, @"^[A-Za-z]{1,3}\d+$") && !Regex.IsMatch(name, @"^[Rr]\d*[Cc]\d*$");
            return plain ? name : "'" + name.Replace("'", "''") + "'";
        }

        public static string Format(Area a, bool rowAbs, bool colAbs)
        {
            string rd = rowAbs ? "$" : "", cd = colAbs ? "$" : "";
            if (a.IsEntireRows && !a.IsEntireCols) return rd + a.R1 + ":" + rd + a.R2;
            if (a.IsEntireCols && !a.IsEntireRows) return cd + ColName(a.C1) + ":" + cd + ColName(a.C2);
            string first = cd + ColName(a.C1) + rd + a.R1;
            if (a.R1 == a.R2 && a.C1 == a.C2) return first;
            return first + ":" + cd + ColName(a.C2) + rd + a.R2;
        }

        public static string FormatR1C1(Area a, bool rowAbs, bool colAbs, int baseRow, int baseCol)
        {
            string R(int r) => rowAbs ? "R" + r : (r == baseRow ? "R" : "R[" + (r - baseRow) + "]");
            string C(int c) => colAbs ? "C" + c : (c == baseCol ? "C" : "C[" + (c - baseCol) + "]");
            if (a.IsEntireRows && !a.IsEntireCols) return a.R1 == a.R2 ? R(a.R1) : R(a.R1) + ":" + R(a.R2);
            if (a.IsEntireCols && !a.IsEntireRows) return a.C1 == a.C2 ? C(a.C1) : C(a.C1) + ":" + C(a.C2);
            string first = R(a.R1) + C(a.C1);
            return a.R1 == a.R2 && a.C1 == a.C2 ? first : first + ":" + R(a.R2) + C(a.C2);
        }

        static readonly Regex CellRx = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d{1,7})$");
        static readonly Regex ColRx = new Regex(@"^\$?([A-Za-z]{1,3})$");
        static readonly Regex RowRx = new Regex(@"^\$?(\d{1,7})$");

        /// <summary>Splits "Sheet1!A1" / "'My sheet'!A1:B2" into the sheet name (or null) and the address part.</summary>
        public static string SplitSheet(string text, out string sheet)
        {
            sheet = null;
            text = text.Trim();
            if (text.StartsWith("=")) text = text.Substring(1).Trim();
            int bang = text.LastIndexOf('!');
            if (bang < 0) return text;
            string s = text.Substring(0, bang);
            if (s.StartsWith("'") && s.EndsWith("'") && s.Length >= 2) s = s.Substring(1, s.Length - 2).Replace("''", "'");
            int rb = s.LastIndexOf(']');
            if (rb >= 0) s = s.Substring(rb + 1);
            sheet = s;
            return text.Substring(bang + 1);
        }

        /// <summary>Parses one area: "A1", "$A$1:$B$3", "A:C", "3:5". Returns null when the text is not an address.</summary>
        public static Area ParseArea(string text)
        {
            text = text.Trim();
            string[] parts = text.Split(':');
            if (parts.Length == 1)
            {
                var m = CellRx.Match(parts[0]);
                if (!m.Success) return null;
                int c = ColNumber(m.Groups[1].Value), r = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                return Valid(r, c) ? new Area(r, c, r, c) : null;
            }
            if (parts.Length != 2) return null;
            Match a = CellRx.Match(parts[0]), b = CellRx.Match(parts[1]);
            if (a.Success && b.Success)
            {
                int r1 = int.Parse(a.Groups[2].Value, CultureInfo.InvariantCulture), c1 = ColNumber(a.Groups[1].Value);
                int r2 = int.Parse(b.Groups[2].Value, CultureInfo.InvariantCulture), c2 = ColNumber(b.Groups[1].Value);
                return Valid(r1, c1) && Valid(r2, c2) ? new Area(r1, c1, r2, c2) : null;
            }
            a = ColRx.Match(parts[0]); b = ColRx.Match(parts[1]);
            if (a.Success && b.Success)
            {
                int c1 = ColNumber(a.Groups[1].Value), c2 = ColNumber(b.Groups[1].Value);
                return c1 <= MaxCols && c2 <= MaxCols ? new Area(1, c1, MaxRows, c2) : null;
            }
            a = RowRx.Match(parts[0]); b = RowRx.Match(parts[1]);
            if (a.Success && b.Success)
            {
                int r1 = int.Parse(a.Groups[1].Value, CultureInfo.InvariantCulture), r2 = int.Parse(b.Groups[1].Value, CultureInfo.InvariantCulture);
                return r1 >= 1 && r2 >= 1 && r1 <= MaxRows && r2 <= MaxRows ? new Area(r1, 1, r2, MaxCols) : null;
            }
            return null;
        }

        /// <summary>Parses "A1,B2:C3" into areas; null when any part is not an address.</summary>
        public static List<Area> ParseAreas(string text)
        {
            var list = new List<Area>();
            foreach (string part in text.Split(','))
            {
                var a = ParseArea(part);
                if (a == null) return null;
                list.Add(a);
            }
            return list.Count > 0 ? list : null;
        }

        static bool Valid(int r, int c) => r >= 1 && r <= MaxRows && c >= 1 && c <= MaxCols;

        // A cell reference inside a formula: not part of a longer name, not a function call.
        static readonly Regex RefRx = new Regex(@"(?<![A-Za-z0-9_.$\]])(\$?)([A-Za-z]{1,3})(\$?)(\d{1,7})(?![A-Za-z0-9_(!])");
        static readonly Regex R1C1Rx = new Regex(@"(?<![A-Za-z0-9_.$\]])[Rr](\[-?\d+\]|\d+)?[Cc](\[-?\d+\]|\d+)?(?![A-Za-z0-9_(!])");

        /// <summary>Applies f to the parts of a formula that lie outside string literals and quoted sheet names.</summary>
        static string OutsideLiterals(string formula, Func<string, string> f)
        {
            var sb = new StringBuilder();
            int i = 0;
            while (i < formula.Length)
            {
                char q = formula[i];
                if (q == '"' || q == '\'')
                {
                    int j = i + 1;
                    while (j < formula.Length)
                    {
                        if (formula[j] == q) { if (j + 1 < formula.Length && formula[j + 1] == q) { j += 2; continue; } break; }
                        j++;
                    }
                    j = Math.Min(j + 1, formula.Length);
                    sb.Append(formula, i, j - i);
                    i = j;
                    continue;
                }
                int k = i;
                while (k < formula.Length && formula[k] != '"' && formula[k] != '\'') k++;
                sb.Append(f(formula.Substring(i, k - i)));
                i = k;
            }
            return sb.ToString();
        }

        /// <summary>Moves the relative references of a formula by (dr, dc), as Excel does when it copies or fills a formula.</summary>
        public static string ShiftFormula(string formula, int dr, int dc)
        {
            if (string.IsNullOrEmpty(formula) || formula[0] != '=' || (dr == 0 && dc == 0)) return formula;
            return OutsideLiterals(formula, part => RefRx.Replace(part, m =>
            {
                int c = ColNumber(m.Groups[2].Value), r = int.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
                if (c > MaxCols) return m.Value;
                if (m.Groups[1].Value == "") c += dc;
                if (m.Groups[3].Value == "") r += dr;
                if (r < 1 || c < 1 || r > MaxRows || c > MaxCols) return "#REF!";
                return m.Groups[1].Value + ColName(c) + m.Groups[3].Value + r;
            }));
        }

        static readonly Regex SheetRefRx = new Regex(@"(?<![A-Za-z0-9_.$\]])(?:('(?:[^']|'')+'|[A-Za-z_][A-Za-z0-9_.]*)!)?(\$?[A-Za-z]{1,3}\$?\d{1,7})(?::(\$?[A-Za-z]{1,3}\$?\d{1,7}))?(?![A-Za-z0-9_(!])");
        static readonly Regex OneRefRx = new Regex(@"^(\$?)([A-Za-z]{1,3})(\$?)(\d{1,7})$");

        /// <summary>
        /// Moves the references of a formula that point at cells of the given sheet after an insert or delete there,
        /// as Excel does (a reference whose cells were all deleted becomes #REF!). ownSheet: the formula sits on that sheet.
        /// </summary>
        public static string AdjustFormula(string formula, string sheet, bool ownSheet, bool rows, int start, int count, int cross1, int cross2)
        {
            if (string.IsNullOrEmpty(formula) || formula[0] != '=') return formula;
            var sb = new StringBuilder();
            int i = 0;
            while (i < formula.Length)
            {
                int q = formula.IndexOf('"', i);
                int end = q < 0 ? formula.Length : q;
                sb.Append(SheetRefRx.Replace(formula.Substring(i, end - i), m =>
                {
                    string prefix = m.Groups[1].Value;
                    string name = prefix.StartsWith("'") ? prefix.Substring(1, prefix.Length - 2).Replace("''", "'") : prefix;
                    bool mine = prefix.Length == 0 ? ownSheet : string.Equals(name, sheet, StringComparison.OrdinalIgnoreCase);
                    if (!mine) return m.Value;
                    Match a = OneRefRx.Match(m.Groups[2].Value), b = OneRefRx.Match(m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
                    if (!a.Success || !b.Success) return m.Value;
                    var area = new Area(int.Parse(a.Groups[4].Value, CultureInfo.InvariantCulture), ColNumber(a.Groups[2].Value), int.Parse(b.Groups[4].Value, CultureInfo.InvariantCulture), ColNumber(b.Groups[2].Value));
                    if (area.C2 > MaxCols) return m.Value;
                    string head = prefix.Length > 0 ? prefix + "!" : "";
                    if (!area.Shift(rows, start, count, cross1, cross2)) return head + "#REF!";
                    string one(Match x, int r, int c) => x.Groups[1].Value + ColName(c) + x.Groups[3].Value + r;
                    return head + one(a, area.R1, area.C1) + (m.Groups[3].Success ? ":" + one(b, area.R2, area.C2) : "");
                }));
                if (q < 0) break;
                int close = formula.IndexOf('"', q + 1);
                while (close >= 0 && close + 1 < formula.Length && formula[close + 1] == '"') close = formula.IndexOf('"', close + 2);
                close = close < 0 ? formula.Length - 1 : close;
                sb.Append(formula, q, close - q + 1);
                i = close + 1;
            }
            return sb.ToString();
        }

        public static string ToR1C1(string formula, int row, int col)
        {
            if (string.IsNullOrEmpty(formula) || formula[0] != '=') return formula;
            return OutsideLiterals(formula, part => RefRx.Replace(part, m =>
            {
                int c = ColNumber(m.Groups[2].Value), r = int.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
                if (c > MaxCols) return m.Value;
                string rs = m.Groups[3].Value == "$" ? "R" + r : (r == row ? "R" : "R[" + (r - row) + "]");
                string cs = m.Groups[1].Value == "$" ? "C" + c : (c == col ? "C" : "C[" + (c - col) + "]");
                return rs + cs;
            }));
        }

        public static string FromR1C1(string formula, int row, int col)
        {
            if (string.IsNullOrEmpty(formula) || formula[0] != '=') return formula;
            return OutsideLiterals(formula, part => R1C1Rx.Replace(part, m =>
            {
                string rp = m.Groups[1].Value, cp = m.Groups[2].Value;
                bool rAbs = rp.Length > 0 && rp[0] != '[', cAbs = cp.Length > 0 && cp[0] != '[';
                int r = rp.Length == 0 ? row : rAbs ? int.Parse(rp, CultureInfo.InvariantCulture) : row + int.Parse(rp.Trim('[', ']'), CultureInfo.InvariantCulture);
                int c = cp.Length == 0 ? col : cAbs ? int.Parse(cp, CultureInfo.InvariantCulture) : col + int.Parse(cp.Trim('[', ']'), CultureInfo.InvariantCulture);
                if (r < 1 || c < 1 || r > MaxRows || c > MaxCols) return "#REF!";
                return (cAbs ? "$" : "") + ColName(c) + (rAbs ? "$" : "") + r;
            }));
        }

        /// <summary>Turns what a caller writes into a cell into what Excel stores: numbers as double, "" as empty.</summary>
        public static object Coerce(object v, string numberFormat)
        {
            switch (v)
            {
                case null: return null;
                case System.Reflection.Missing _: return null;
                case ExcelDna.Integration.ExcelEmpty _: return null;
                case ExcelDna.Integration.ExcelMissing _: return null;
                case string s:
                    if (s.Length == 0) return null;
                    if (numberFormat != "@" && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && s.Trim() == s) return d;
                    return s;
                case int _: case long _: case short _: case byte _: case float _: case decimal _: case uint _: case ulong _: case ushort _: case sbyte _:
                    return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                default: return v;
            }
        }

        public static string Text(object v)
        {
            switch (v)
            {
                case null: return "";
                case bool b: return b ? "TRUE" : "FALSE";
                case double d: return d.ToString(CultureInfo.InvariantCulture);
                case DateTime dt: return dt.ToString(CultureInfo.InvariantCulture);
                default: return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>An object[,] with lower bounds 1, as Excel hands out multi-cell values.</summary>
        public static object[,] NewArray(int rows, int cols) => (object[,])Array.CreateInstance(typeof(object), new[] { rows, cols }, new[] { 1, 1 });
    }
}
