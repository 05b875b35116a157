// Stands in for the Office host (Excel): the Range of the in-memory workbook, one or more rectangles of a stand-in worksheet
// that move with inserted and deleted cells as Excel's ranges do. Not a rebuild of Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    public sealed class SheetRange : Range
    {
        internal enum Kind { Cells, Rows, Columns }

        internal readonly Worksheet Sheet;
        internal readonly List<Area> Parts;
        internal readonly Kind Of;

        internal SheetRange(Worksheet sheet, IEnumerable<Area> parts, Kind kind = Kind.Cells)
        {
            Sheet = sheet;
            Parts = parts.Select(p => p.Clone()).ToList();
            Of = kind;
            sheet.Track(this);
        }

        internal SheetRange(Worksheet sheet, Area a, Kind kind = Kind.Cells) : this(sheet, new[] { a }, kind) { }

        internal Area First => Parts.Count > 0 ? Parts[0] : throw new COMException("Object required: the range was deleted", unchecked((int)0x800A01A8));
        private Grid G => Sheet.Grid;
        private bool IsSingleCell => Parts.Count == 1 && First.CellCount == 1;
        private SheetRange With(IEnumerable<Area> parts, Kind kind = Kind.Cells) => new SheetRange(Sheet, parts, kind);
        private IEnumerable<(int r, int c)> CellsOf(Area a)
        {
            for (int r = a.R1; r <= a.R2; r++) for (int c = a.C1; c <= a.C2; c++) yield return (r, c);
        }

        /// <summary>Cells a format or lock change reaches: every cell of a small area, only the stored ones of a huge one.</summary>
        private IEnumerable<(int r, int c)> Touch(Area a) => a.CellCount <= 200000 ? CellsOf(a) : G.In(a).Select(kv => kv.Key).ToList();

        public Application Application => Sheet.Application;
        public dynamic Parent => Sheet;
        public Worksheet Worksheet => Sheet;
        public Range Cells => With(Parts, Kind.Cells);
        public Range Rows => With(Parts, Kind.Rows);
        public Range Columns => With(Parts, Kind.Columns);
        public Range EntireRow => With(Parts.Select(p => new Area(p.R1, 1, p.R2, A1.MaxCols)));
        public Range EntireColumn => With(Parts.Select(p => new Area(1, p.C1, A1.MaxRows, p.C2)));
        public Areas Areas => new Areas(Parts.Select(p => (Range)With(new[] { p })).ToList());

        public dynamic this[object RowIndex, object ColumnIndex = null] => At(RowIndex, ColumnIndex);

        private Range At(object rowIndex, object columnIndex)
        {
            Area a = First;
            if (A1.IsMissing(columnIndex))
            {
                if (rowIndex is string s)
                {
                    if (Of == Kind.Columns && !s.Contains(":")) s = s + ":" + s;
                    if (Of == Kind.Rows && !s.Contains(":")) s = s + ":" + s;
                    Area p = A1.ParseArea(s) ?? throw A1.Fail("Bad index " + s);
                    return With(new[] { Move(p, a.R1 - 1, a.C1 - 1) }, Of);
                }
                int n = Convert.ToInt32(rowIndex, CultureInfo.InvariantCulture);
                switch (Of)
                {
                    case Kind.Rows: return With(new[] { Check(new Area(a.R1 + n - 1, a.C1, a.R1 + n - 1, a.C2)) }, Kind.Rows);
                    case Kind.Columns: return With(new[] { Check(new Area(a.R1, a.C1 + n - 1, a.R2, a.C1 + n - 1)) }, Kind.Columns);
                    default:
                        int w = a.Cols, r = a.R1 + (n - 1) / w, c = a.C1 + (n - 1) % w;
                        return With(new[] { Check(new Area(r, c, r, c)) });
                }
            }
            int row = a.R1 + Convert.ToInt32(rowIndex, CultureInfo.InvariantCulture) - 1;
            int col = a.C1 + Convert.ToInt32(columnIndex, CultureInfo.InvariantCulture) - 1;
            return With(new[] { Check(new Area(row, col, row, col)) });
        }

        private static Area Move(Area a, int dr, int dc) => Check(new Area(a.R1 + dr, a.C1 + dc, a.R2 + dr, a.C2 + dc));

        private static Area Check(Area a)
        {
            if (a.R1 < 1 || a.C1 < 1 || a.R2 > A1.MaxRows || a.C2 > A1.MaxCols) throw A1.Fail("The range lies outside the sheet");
            return a;
        }

        public DefaultIndexer _Default => new DefaultIndexer(this);
        public RangeIndexer Range => new RangeIndexer(get_Range);
        public OffsetIndexer Offset => new OffsetIndexer(this);
        public ResizeIndexer Resize => new ResizeIndexer(this);
        public AddressIndexer Address => new AddressIndexer(this);

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            Area a = First;
            List<Area> p1 = Resolve(Cell1, a);
            if (A1.IsMissing(Cell2)) return With(p1);
            List<Area> p2 = Resolve(Cell2, a);
            Area x = p1[0], y = p2[0];
            return With(new[] { new Area(Math.Min(x.R1, y.R1), Math.Min(x.C1, y.C1), Math.Max(x.R2, y.R2), Math.Max(x.C2, y.C2)) });
        }

        private List<Area> Resolve(object cell, Area origin)
        {
            if (cell is SheetRange r) return r.Parts.Select(p => p.Clone()).ToList();
            string text = Convert.ToString(cell, CultureInfo.InvariantCulture) ?? throw A1.Fail("Missing address");
            string address = A1.SplitSheet(text, out string sheetName);
            var parts = A1.ParseAreas(address);
            if (parts != null) return parts.Select(p => Move(p, origin.R1 - 1, origin.C1 - 1)).ToList();
            Name name = Sheet.FindName(text);
            if (name?.RefersToRange is SheetRange nr) return nr.Parts.Select(p => p.Clone()).ToList();
            throw A1.Fail("Not an address or a name: " + text);
        }

        public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int dr = A1.IsMissing(RowOffset) ? 0 : Convert.ToInt32(RowOffset, CultureInfo.InvariantCulture);
            int dc = A1.IsMissing(ColumnOffset) ? 0 : Convert.ToInt32(ColumnOffset, CultureInfo.InvariantCulture);
            if (Parts.Count == 0) throw A1.Fail("Object required");
            return With(Parts.Select(p => Move(p, dr, dc)));
        }

        public Range get_Resize(object RowSize = null, object ColumnSize = null)
        {
            Area a = First;
            int rows = A1.IsMissing(RowSize) ? a.Rows : Convert.ToInt32(RowSize, CultureInfo.InvariantCulture);
            int cols = A1.IsMissing(ColumnSize) ? a.Cols : Convert.ToInt32(ColumnSize, CultureInfo.InvariantCulture);
            if (rows < 1 || cols < 1) throw A1.Fail("Resize needs a positive size");
            return With(new[] { Check(new Area(a.R1, a.C1, a.R1 + rows - 1, a.C1 + cols - 1)) });
        }

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool ra = A1.Flag(RowAbsolute, true), ca = A1.Flag(ColumnAbsolute, true), ext = A1.Flag(External, false);
            if (Parts.Count == 0) throw A1.Fail("Object required");
            int br = 1, bc = 1;
            if (RelativeTo is SheetRange rel) { br = rel.First.R1; bc = rel.First.C1; }
            string body = string.Join(",", Parts.Select(p => ReferenceStyle == XlReferenceStyle.xlR1C1 ? A1.FormatR1C1(p, ra, ca, br, bc) : A1.Format(p, ra, ca)));
            if (!ext) return body;
            string sheet = "[" + Sheet.Book.Name + "]" + Sheet.Name;
            bool quote = A1.QuoteSheet(Sheet.Name).StartsWith("'") || Sheet.Book.Name.IndexOfAny(new[] { ' ', '-', '\'' }) >= 0;
            return (quote ? "'" + sheet.Replace("'", "''") + "'" : sheet) + "!" + body;
        }

        public dynamic get_Value(object RangeValueDataType = null) => Value;
        public void set_Value(object RangeValueDataType, object value) => Value = value;

        public dynamic Value { get => Read(c => c?.Value); set => Write(value, false); }
        public dynamic Value2
        {
            get => Read(c => c?.Value is DateTime d ? d.ToOADate() : c?.Value);
            set => Write(value, false);
        }
        public dynamic Text => A1.Text(G.Get(First.R1, First.C1)?.Value);

        public dynamic Formula
        {
            get => Read(c => c?.Formula ?? A1.Text(c?.Value));
            set => Write(value, true);
        }

        public dynamic FormulaR1C1
        {
            get
            {
                Area a = First;
                if (IsSingleCell) { var c = G.Get(a.R1, a.C1); return c?.Formula != null ? A1.ToR1C1(c.Formula, a.R1, a.C1) : A1.Text(c?.Value); }
                var arr = A1.NewArray(a.Rows, a.Cols);
                foreach (var (r, col) in CellsOf(a)) { var c = G.Get(r, col); arr[r - a.R1 + 1, col - a.C1 + 1] = c?.Formula != null ? A1.ToR1C1(c.Formula, r, col) : A1.Text(c?.Value); }
                return arr;
            }
            set
            {
                Sheet.CheckContents(this);
                foreach (var a in Parts)
                    foreach (var (r, c) in CellsOf(a))
                    {
                        object v = value is Array arr ? ArrayAt(arr, r - a.R1, c - a.C1) : value;
                        Put(r, c, v is string s && s.StartsWith("=") ? A1.FromR1C1(s, r, c) : v, true);
                    }
            }
        }

        public dynamic FormulaArray
        {
            get { var c = G.Get(First.R1, First.C1); return c?.Formula ?? A1.Text(c?.Value); }
            set
            {
                Sheet.CheckContents(this);
                foreach (var a in Parts)
                    foreach (var (r, c) in CellsOf(a))
                    {
                        Put(r, c, value, true);
                        var cell = G.Get(r, c);
                        if (cell?.Formula != null) cell.ArrayFormula = true;
                    }
            }
        }

        public dynamic HasFormula
        {
            get
            {
                bool any = false, all = true;
                foreach (var a in Parts)
                    foreach (var (r, c) in CellsOf(a)) { bool f = G.Get(r, c)?.Formula != null; any |= f; all &= f; }
                return all ? true : any ? (bool?)null : false;
            }
        }

        private object Read(Func<Cell, object> f)
        {
            Area a = First;
            if (IsSingleCell) return f(G.Get(a.R1, a.C1));
            var arr = A1.NewArray(a.Rows, a.Cols);
            foreach (var kv in G.In(a)) arr[kv.Key.r - a.R1 + 1, kv.Key.c - a.C1 + 1] = f(kv.Value);
            for (int i = 1; i <= a.Rows; i++)
                for (int j = 1; j <= a.Cols; j++)
                    if (arr[i, j] == null && G.Get(a.R1 + i - 1, a.C1 + j - 1) == null) arr[i, j] = f(null);
            return arr;
        }

        private static object ArrayAt(Array arr, int i, int j)
        {
            if (arr.Rank == 1)
            {
                int n = arr.GetLength(0);
                return j < n ? arr.GetValue(arr.GetLowerBound(0) + j) : ErrorNA;
            }
            int rows = arr.GetLength(0), cols = arr.GetLength(1);
            if (rows == 1) i = 0;
            if (cols == 1) j = 0;
            return i < rows && j < cols ? arr.GetValue(arr.GetLowerBound(0) + i, arr.GetLowerBound(1) + j) : ErrorNA;
        }

        /// <summary>The #N/A error as Excel hands it to COM callers.</summary>
        internal const int ErrorNA = -2146826246;

        private void Write(object value, bool asFormula)
        {
            Sheet.CheckContents(this);
            foreach (var a in Parts)
            {
                if (value is Array arr && !(value is byte[]))
                {
                    foreach (var (r, c) in CellsOf(a)) Put(r, c, ArrayAt(arr, r - a.R1, c - a.C1), asFormula);
                    continue;
                }
                foreach (var (r, c) in CellsOf(a))
                {
                    object v = value is string s && s.StartsWith("=") && s.Length > 1 ? A1.ShiftFormula(s, r - a.R1, c - a.C1) : value;
                    Put(r, c, v, asFormula);
                }
            }
        }

        /// <summary>Writes one cell: a string starting with "=" becomes a formula, anything else a value.</summary>
        internal void Put(int r, int c, object v, bool asFormula)
        {
            var cell = G.Get(r, c);
            string fmt = cell?.NumberFormat ?? "General";
            if (v is string s && s.StartsWith("=") && s.Length > 1 && fmt != "@")
            {
                cell = G.Edit(r, c);
                cell.Formula = s; cell.ArrayFormula = false;
                return;
            }
            object stored = A1.Coerce(v, fmt);
            if (stored == null && cell == null) return;
            cell = G.Edit(r, c);
            cell.Formula = null; cell.ArrayFormula = false;
            cell.Value = stored;
            G.Tidy(r, c);
        }

        public dynamic NumberFormat
        {
            get
            {
                string f = null;
                foreach (var a in Parts)
                    foreach (var (r, c) in a.CellCount <= 200000 ? CellsOf(a) : new[] { (a.R1, a.C1) })
                    {
                        string x = G.Get(r, c)?.NumberFormat ?? "General";
                        if (f == null) f = x; else if (f != x) return null;
                    }
                return f;
            }
            set
            {
                Sheet.CheckFormat(this);
                string f = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(f)) f = "General";
                foreach (var a in Parts) foreach (var (r, c) in Touch(a)) { G.Edit(r, c).NumberFormat = f; G.Tidy(r, c); }
            }
        }

        private IEnumerable<Line> LinesOf(bool rows, bool edit)
        {
            foreach (var a in Parts)
            {
                if (rows) for (int r = a.R1; r <= a.R2; r++) yield return G.Row(r, edit);
                else for (int c = a.C1; c <= a.C2; c++) yield return G.Col(c, edit);
            }
        }

        public dynamic ColumnWidth
        {
            get { var w = LinesOf(false, false).Take(100).Select(l => l.Size ?? 8.43).Distinct().ToList(); return w.Count == 1 ? (object)w[0] : null; }
            set { Sheet.CheckFormat(this); double v = Convert.ToDouble(value, CultureInfo.InvariantCulture); foreach (var l in LinesOf(false, true)) l.Size = v; }
        }

        public dynamic RowHeight
        {
            get { var h = LinesOf(true, false).Take(100).Select(l => l.Size ?? 15.0).Distinct().ToList(); return h.Count == 1 ? (object)h[0] : null; }
            set { Sheet.CheckFormat(this); double v = Convert.ToDouble(value, CultureInfo.InvariantCulture); foreach (var l in LinesOf(true, true)) l.Size = v; }
        }

        /// <summary>Hidden works on whole rows or whole columns (or the Rows/Columns of a range) only, as in Excel.</summary>
        private bool RowsNotCols
        {
            get
            {
                Area a = First;
                if (a.IsEntireRows || Of == Kind.Rows) return true;
                if (a.IsEntireCols || Of == Kind.Columns) return false;
                throw A1.Fail("Unable to use the Hidden property: the range must span whole rows or whole columns");
            }
        }

        public dynamic Hidden
        {
            get
            {
                var lines = LinesOf(RowsNotCols, false).ToList();
                return lines.All(l => l.Hidden) ? true : lines.Any(l => l.Hidden) ? (bool?)null : false;
            }
            set { bool rows = RowsNotCols; Sheet.CheckFormat(this); bool v = Convert.ToBoolean(value); foreach (var l in LinesOf(rows, true)) l.Hidden = v; }
        }

        public dynamic OutlineLevel
        {
            get { bool rows = !First.IsEntireCols; return LinesOf(rows, false).First().Outline; }
            set { bool rows = !First.IsEntireCols; int v = Convert.ToInt32(value); foreach (var l in LinesOf(rows, true)) l.Outline = v; }
        }

        public dynamic Group(object Start = null, object End = null, object By = null, object Periods = null)
        {
            Area a = First;
            bool rows = a.IsEntireRows || (!a.IsEntireCols && !(a.Rows == 1 && a.Cols > 1));
            foreach (var l in LinesOf(rows, true)) l.Outline = Math.Min(l.Outline + 1, 8);
            return null;
        }

        public dynamic Ungroup()
        {
            Area a = First;
            bool rows = a.IsEntireRows || (!a.IsEntireCols && !(a.Rows == 1 && a.Cols > 1));
            var lines = LinesOf(rows, true).ToList();
            if (lines.All(l => l.Outline <= 1)) throw A1.Fail("Ungroup method of Range class failed");
            foreach (var l in lines) l.Outline = Math.Max(1, l.Outline - 1);
            return null;
        }

        public dynamic Locked
        {
            get
            {
                bool any = false, all = true;
                foreach (var a in Parts) foreach (var (r, c) in a.CellCount <= 200000 ? CellsOf(a) : new[] { (a.R1, a.C1) }) { bool l = G.Get(r, c)?.Locked ?? true; any |= l; all &= l; }
                return all ? true : any ? (bool?)null : false;
            }
            set
            {
                Sheet.CheckFormat(this);
                bool v = Convert.ToBoolean(value);
                foreach (var a in Parts) foreach (var (r, c) in Touch(a)) { G.Edit(r, c).Locked = v; G.Tidy(r, c); }
            }
        }

        public dynamic MergeCells
        {
            get => false;
            set { if (Convert.ToBoolean(value)) throw new NotImplementedException("The Office stand-in does not merge cells"); }
        }

        public dynamic Name
        {
            get => Sheet.Book.NameOf(this);
            set
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                string local = A1.SplitSheet(text, out string sheetName);
                Worksheet scope = sheetName != null ? Sheet.Book.SheetNamed(sheetName) : null;
                (scope?.Names ?? Sheet.Book.Names).Add(local, this);
            }
        }

        public int Row => First.R1;
        public int Column => First.C1;

        public int Count
        {
            get
            {
                long n = Parts.Sum(p => Of == Kind.Rows ? p.Rows : Of == Kind.Columns ? p.Cols : p.CellCount);
                if (n > int.MaxValue) throw new COMException("Overflow: use CountLarge", unchecked((int)0x800A0006));
                return (int)n;
            }
        }

        public dynamic CountLarge => Parts.Sum(p => Of == Kind.Rows ? p.Rows : Of == Kind.Columns ? p.Cols : p.CellCount);

        public Font Font => new Font(this);
        public Interior Interior => new Interior(this);
        public Validation Validation => new Validation();
        public Errors Errors => new Errors();
        public ListObject ListObject => Sheet.TableAt(First.R1, First.C1);

        internal void Format(Action<Cell> f)
        {
            Sheet.CheckFormat(this);
            foreach (var a in Parts) foreach (var (r, c) in Touch(a)) { f(G.Edit(r, c)); G.Tidy(r, c); }
        }

        internal object FormatOf(Func<Cell, object> f)
        {
            object v = null; bool first = true;
            foreach (var a in Parts)
                foreach (var (r, c) in a.CellCount <= 200000 ? CellsOf(a) : new[] { (a.R1, a.C1) })
                {
                    object x = f(G.Get(r, c));
                    if (first) { v = x; first = false; } else if (!Equals(v, x)) return null;
                }
            return v;
        }

        public dynamic Activate()
        {
            Sheet.Activate();
            Area a = First;
            if (!(Sheet.SelectionRange?.Parts.Any(p => p.Contains(a.R1, a.C1)) ?? false)) Sheet.SelectionRange = With(Parts);
            Sheet.ActiveCellArea = new Area(a.R1, a.C1, a.R1, a.C1);
            return true;
        }

        public dynamic Select()
        {
            Sheet.Activate();
            Sheet.SelectionRange = With(Parts);
            Sheet.ActiveCellArea = new Area(First.R1, First.C1, First.R1, First.C1);
            return true;
        }

        public dynamic AutoFit() => true;

        public dynamic Clear()
        {
            Sheet.CheckContents(this);
            foreach (var a in Parts) foreach (var kv in G.In(a).ToList()) G.Set(kv.Key.r, kv.Key.c, null);
            return true;
        }

        public dynamic ClearContents()
        {
            Sheet.CheckContents(this);
            foreach (var a in Parts)
                foreach (var kv in G.In(a).ToList())
                {
                    kv.Value.Value = null; kv.Value.Formula = null; kv.Value.ArrayFormula = false;
                    G.Tidy(kv.Key.r, kv.Key.c);
                }
            return true;
        }

        public dynamic ClearFormats()
        {
            Sheet.CheckFormat(this);
            foreach (var a in Parts)
                foreach (var kv in G.In(a).ToList()) { kv.Value.CopyFormatFrom(null); G.Tidy(kv.Key.r, kv.Key.c); }
            return true;
        }

        public dynamic Copy(object Destination = null)
        {
            if (A1.IsMissing(Destination)) { Sheet.Application.Clipboard = (this, false); return true; }
            ((SheetRange)Destination).PasteFrom(this, XlPasteType.xlPasteAll);
            return true;
        }

        public dynamic Cut(object Destination = null)
        {
            if (A1.IsMissing(Destination)) { Sheet.Application.Clipboard = (this, true); return true; }
            var dest = (SheetRange)Destination;
            var snapshot = Snapshot(First);
            Sheet.CheckContents(this);
            foreach (var kv in G.In(First).ToList()) G.Set(kv.Key.r, kv.Key.c, null);
            dest.PasteSnapshot(snapshot, First, XlPasteType.xlPasteAll);
            return true;
        }

        public dynamic CopyPicture(XlPictureAppearance Appearance = XlPictureAppearance.xlScreen, XlCopyPictureFormat Format = XlCopyPictureFormat.xlPicture) => true;

        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null)
        {
            var (source, cut) = Sheet.Application.Clipboard;
            if (source == null) throw A1.Fail("PasteSpecial method of Range class failed: nothing was copied");
            PasteFrom(source, Paste);
            return true;
        }

        private Dictionary<(int, int), Cell> Snapshot(Area a) => a.CellCount > 4000000 ? throw A1.Fail("Selection too large") :
            G.In(a).ToDictionary(kv => (kv.Key.r - a.R1, kv.Key.c - a.C1), kv => kv.Value.Clone());

        internal void PasteFrom(SheetRange source, XlPasteType mode) => PasteSnapshot(source.Snapshot(source.First), source.First, mode, source.Sheet);

        /// <summary>Pastes copied cells at this range's top-left, repeated when this range is a whole multiple of the source, as Excel does.</summary>
        private void PasteSnapshot(Dictionary<(int, int), Cell> snap, Area src, XlPasteType mode, Worksheet from = null)
        {
            Sheet.CheckContents(this);
            Area d = First;
            int tr = d.Rows % src.Rows == 0 && d.Rows > src.Rows ? d.Rows / src.Rows : 1;
            int tc = d.Cols % src.Cols == 0 && d.Cols > src.Cols ? d.Cols / src.Cols : 1;
            for (int i = 0; i < tr; i++)
                for (int j = 0; j < tc; j++)
                    for (int r = 0; r < src.Rows; r++)
                        for (int c = 0; c < src.Cols; c++)
                        {
                            int row = d.R1 + i * src.Rows + r, col = d.C1 + j * src.Cols + c;
                            if (row > A1.MaxRows || col > A1.MaxCols) continue;
                            snap.TryGetValue((r, c), out Cell s);
                            PasteCell(row, col, s, src.R1 + r, src.C1 + c, mode);
                        }
        }

        private void PasteCell(int row, int col, Cell s, int srcRow, int srcCol, XlPasteType mode)
        {
            var cell = G.Edit(row, col);
            if (mode != XlPasteType.xlPasteFormats)
            {
                cell.Value = s?.Value;
                cell.Formula = mode == XlPasteType.xlPasteValues ? null : (s?.Formula == null ? null : A1.ShiftFormula(s.Formula, row - srcRow, col - srcCol));
                cell.ArrayFormula = cell.Formula != null && (s?.ArrayFormula ?? false);
            }
            if (mode == XlPasteType.xlPasteAll || mode == XlPasteType.xlPasteFormats) cell.CopyFormatFrom(s);
            G.Tidy(row, col);
        }

        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            var (clip, cut) = Sheet.Application.Clipboard;
            Area a = First.Clone();
            bool down = A1.IsMissing(Shift)
                ? a.IsEntireRows || (!a.IsEntireCols && a.Cols >= a.Rows)
                : Convert.ToInt32(Shift, CultureInfo.InvariantCulture) == (int)XlInsertShiftDirection.xlShiftDown;
            if (cut && clip != null && clip.Sheet == Sheet)
            {
                InsertCut(clip, a, down);
                Sheet.Application.Clipboard = (null, false);
                return true;
            }
            if (down)
            {
                Sheet.ShiftCells(true, a.R1, a.Rows, a.C1, a.C2);
                bool fromBelow = !A1.IsMissing(CopyOrigin) && !(CopyOrigin is bool) && Convert.ToInt32(CopyOrigin, CultureInfo.InvariantCulture) == (int)XlInsertFormatOrigin.xlFormatFromRightOrBelow;
                int srcRow = fromBelow ? a.R1 + a.Rows : a.R1 - 1;
                if (srcRow >= 1 && srcRow <= A1.MaxRows)
                    foreach (var kv in G.In(new Area(srcRow, a.C1, srcRow, a.C2)).ToList())
                        for (int r = a.R1; r <= a.R2; r++) { G.Edit(r, kv.Key.c).CopyFormatFrom(kv.Value); G.Tidy(r, kv.Key.c); }
            }
            else
            {
                Sheet.ShiftCells(false, a.C1, a.Cols, a.R1, a.R2);
                bool fromRight = !A1.IsMissing(CopyOrigin) && !(CopyOrigin is bool) && Convert.ToInt32(CopyOrigin, CultureInfo.InvariantCulture) == (int)XlInsertFormatOrigin.xlFormatFromRightOrBelow;
                int srcCol = fromRight ? a.C1 + a.Cols : a.C1 - 1;
                if (srcCol >= 1 && srcCol <= A1.MaxCols)
                    foreach (var kv in G.In(new Area(a.R1, srcCol, a.R2, srcCol)).ToList())
                        for (int c = a.C1; c <= a.C2; c++) { G.Edit(kv.Key.r, c).CopyFormatFrom(kv.Value); G.Tidy(kv.Key.r, c); }
            }
            return true;
        }

        /// <summary>Excel's "insert cut cells": the cut block leaves its place and is inserted at this range.</summary>
        private void InsertCut(SheetRange clip, Area at, bool down)
        {
            Area s = clip.First.Clone();
            var snap = clip.Snapshot(s);
            int width = down ? s.Rows : s.Cols;
            int target = down ? at.R1 : at.C1;
            int srcStart = down ? s.R1 : s.C1;
            // names that point inside the cut block go along with it, as in Excel
            var moving = Sheet.Book.NameList.Where(n => n.RefSheet == Sheet && n.RefAreas != null && n.RefAreas.All(s.Contains))
                .Select(n => (name: n, areas: n.RefAreas.Select(p => p.Clone()).ToList())).ToList();
            if (down) Sheet.ShiftCells(true, s.R1, -s.Rows, s.C1, s.C2); else Sheet.ShiftCells(false, s.C1, -s.Cols, s.R1, s.R2);
            if (target > srcStart) target -= width;
            Area dest = down ? new Area(target, s.C1, target + s.Rows - 1, s.C2) : new Area(s.R1, target, s.R2, target + s.Cols - 1);
            if (down) Sheet.ShiftCells(true, dest.R1, s.Rows, s.C1, s.C2); else Sheet.ShiftCells(false, dest.C1, s.Cols, s.R1, s.R2);
            foreach (var kv in snap)
            {
                int r = dest.R1 + kv.Key.Item1, c = dest.C1 + kv.Key.Item2;
                var cell = kv.Value.Clone();
                if (cell.Formula != null) cell.Formula = A1.ShiftFormula(cell.Formula, r - (s.R1 + kv.Key.Item1), c - (s.C1 + kv.Key.Item2));
                G.Set(r, c, cell);
            }
            foreach (var (name, areas) in moving)
            {
                name.RefSheet = Sheet;
                name.RefAreas = areas.Select(p => new Area(p.R1 - s.R1 + dest.R1, p.C1 - s.C1 + dest.C1, p.R2 - s.R1 + dest.R1, p.C2 - s.C1 + dest.C1)).ToList();
                name.Formula = null;
            }
        }

        public dynamic Delete(object Shift = null)
        {
            foreach (var a in Parts.Select(p => p.Clone()).OrderByDescending(p => p.R1).ThenByDescending(p => p.C1).ToList())
            {
                bool up;
                if (a.IsEntireRows) up = true;
                else if (a.IsEntireCols) up = false;
                else if (!A1.IsMissing(Shift)) up = Convert.ToInt32(Shift, CultureInfo.InvariantCulture) == (int)XlDeleteShiftDirection.xlShiftUp;
                else up = a.Cols >= a.Rows;
                if (up) Sheet.ShiftCells(true, a.R1, -a.Rows, a.C1, a.C2);
                else Sheet.ShiftCells(false, a.C1, -a.Cols, a.R1, a.R2);
            }
            return true;
        }

        public dynamic AutoFill(Range Destination, XlAutoFillType Type = XlAutoFillType.xlFillDefault)
        {
            var dest = (SheetRange)Destination;
            Area s = First, d = dest.First;
            if (dest.Sheet != Sheet || !d.Contains(s) || (d.Rows != s.Rows && d.Cols != s.Cols))
                throw A1.Fail("AutoFill method of Range class failed");
            Sheet.CheckContents(dest);
            bool vertical = d.Rows != s.Rows;
            var snap = Snapshot(s);
            int n = vertical ? s.Rows : s.Cols;
            foreach (var (r, c) in CellsOf(d))
            {
                if (s.Contains(r, c)) continue;
                int along = vertical ? r - s.R1 : c - s.C1;
                int k = ((along % n) + n) % n;
                int sr = vertical ? s.R1 + k : r, sc = vertical ? c : s.C1 + k;
                snap.TryGetValue((sr - s.R1, sc - s.C1), out Cell src);
                var cell = src?.Clone() ?? new Cell();
                if (cell.Formula != null) cell.Formula = A1.ShiftFormula(cell.Formula, r - sr, c - sc);
                else if (Type == XlAutoFillType.xlFillDefault) cell.Value = Series(snap, s, vertical, vertical ? c - s.C1 : r - s.R1, along, k, cell.Value);
                G.Set(r, c, cell);
            }
            return true;
        }

        /// <summary>xlFillDefault: two or more numbers continue their linear step; a text ending in a number counts up from it.</summary>
        private static object Series(Dictionary<(int, int), Cell> snap, Area s, bool vertical, int cross, int along, int k, object v)
        {
            int n = vertical ? s.Rows : s.Cols;
            var nums = new List<double>();
            for (int i = 0; i < n; i++)
            {
                snap.TryGetValue(vertical ? (i, cross) : (cross, i), out Cell c);
                if (c?.Formula == null && c?.Value is double x) nums.Add(x); else break;
            }
            if (nums.Count == n && n >= 2)
            {
                double step = (nums[n - 1] - nums[0]) / (n - 1);
                return nums[0] + step * along;
            }
            if (v is string text)
            {
                var m = Regex.Match(text, @"^(.*?)(\d+)$");
                if (m.Success && n == 1)
                {
                    long start = long.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    long next = start + along;
                    return next >= 0 ? m.Groups[1].Value + next.ToString(CultureInfo.InvariantCulture).PadLeft(m.Groups[2].Value.Length, '0') : text;
                }
            }
            return v;
        }

        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var found = new List<Area>();
            int filter = A1.IsMissing(Value) ? 23 : Convert.ToInt32(Value, CultureInfo.InvariantCulture);
            foreach (var a in Parts)
            {
                switch (Type)
                {
                    case XlCellType.xlCellTypeVisible:
                        foreach (var (r1, r2) in Runs(a.R1, a.R2, r => G.Row(r, false).Hidden, G.Rows))
                            foreach (var (c1, c2) in Runs(a.C1, a.C2, c => G.Col(c, false).Hidden, G.Cols))
                                found.Add(new Area(r1, c1, r2, c2));
                        break;
                    case XlCellType.xlCellTypeBlanks:
                        Area used = Sheet.UsedArea;
                        Area scan = Area.Intersect(a, used);
                        if (scan != null) foreach (var (r, c) in CellsOf(scan)) if (!(G.Get(r, c)?.HasContent ?? false)) found.Add(new Area(r, c, r, c));
                        break;
                    default:
                        bool formulas = Type == XlCellType.xlCellTypeFormulas;
                        foreach (var kv in G.In(a).OrderBy(kv => kv.Key.r).ThenBy(kv => kv.Key.c))
                        {
                            var cell = kv.Value;
                            if (!cell.HasContent || (cell.Formula != null) != formulas) continue;
                            if (A1.IsMissing(Value) || (filter & KindOf(cell.Value)) != 0) found.Add(new Area(kv.Key.r, kv.Key.c, kv.Key.r, kv.Key.c));
                        }
                        break;
                }
            }
            if (found.Count == 0) throw A1.Fail("No cells were found.");
            return With(found);
        }

        private static int KindOf(object v)
        {
            switch (v)
            {
                case bool _: return 4;
                case string _: return 2;
                case int i when i <= -2146826200 && i >= -2146826300: return 16;
                case null: return 0;
                default: return 1;
            }
        }

        /// <summary>Runs of lines from lo to hi that are not hidden.</summary>
        private static IEnumerable<(int, int)> Runs(int lo, int hi, Func<int, bool> hidden, Dictionary<int, Line> lines)
        {
            var cuts = lines.Where(kv => kv.Value.Hidden && kv.Key >= lo && kv.Key <= hi).Select(kv => kv.Key).OrderBy(x => x).ToList();
            int start = lo;
            foreach (int h in cuts)
            {
                if (h > start) yield return (start, h - 1);
                start = h + 1;
            }
            if (start <= hi) yield return (start, hi);
        }

        public dynamic AutoFilter(object Field = null, object Criteria1 = null, XlAutoFilterOperator Operator = XlAutoFilterOperator.xlAnd, object Criteria2 = null, object VisibleDropDown = null)
        {
            var table = ListObject;
            AutoFilterStandIn filter = table?.Filter ?? Sheet.SheetFilter;
            if (table == null && A1.IsMissing(Field))
            {
                // With no field, AutoFilter switches the sheet's filter off, or on over this range.
                if (filter != null) { filter.ShowAllData(); Sheet.SheetFilter = null; }
                else Sheet.SheetFilter = new AutoFilterStandIn(FilterArea());
                return true;
            }
            if (filter == null) filter = Sheet.SheetFilter = new AutoFilterStandIn(FilterArea());
            if (!A1.IsMissing(Field)) filter.Set(Convert.ToInt32(Field, CultureInfo.InvariantCulture), Criteria1, Operator, Criteria2);
            return true;
        }

        private SheetRange FilterArea()
        {
            Area a = First;
            if (a.CellCount == 1) a = Sheet.UsedArea ?? a;
            return With(new[] { a });
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var a in Parts.ToList())
            {
                if (Of == Kind.Rows) for (int r = a.R1; r <= a.R2; r++) yield return With(new[] { new Area(r, a.C1, r, a.C2) }, Kind.Rows);
                else if (Of == Kind.Columns) for (int c = a.C1; c <= a.C2; c++) yield return With(new[] { new Area(a.R1, c, a.R2, c) }, Kind.Columns);
                else foreach (var (r, c) in CellsOf(a)) yield return With(new[] { new Area(r, c, r, c) });
            }
        }

        public override string ToString() => Parts.Count > 0 ? Sheet.Name + "!" + get_Address() : "(deleted range)";
    }
}
