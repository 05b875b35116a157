// Stands in for the Office host (Excel interop _Worksheet/Worksheet): a sheet of the in-memory workbook with the members the add-in library calls. Not a rebuild of Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public abstract class _Worksheet
    {
        internal Grid Grid = new Grid();
        internal readonly Workbook Book;
        private string _name;
        private readonly List<WeakReference<SheetRange>> _live = new List<WeakReference<SheetRange>>();
        internal readonly List<ListObject> Tables = new List<ListObject>();
        internal readonly List<ChartObject> Charts = new List<ChartObject>();
        internal AutoFilterStandIn SheetFilter;
        internal SheetRange SelectionRange;
        internal Area ActiveCellArea = new Area(1, 1, 1, 1);
        private string _password;
        private Protection _protection = new Protection();

        internal _Worksheet(Workbook book, string name)
        {
            Book = book;
            _name = name;
        }

        internal void Track(SheetRange r)
        {
            if (_live.Count > 4096 && _live.Count % 4096 == 0) _live.RemoveAll(w => !w.TryGetTarget(out _));
            _live.Add(new WeakReference<SheetRange>(r));
        }

        public Application Application => Book.Application;
        public dynamic Parent => Book;
        public string Name
        {
            get => _name;
            set
            {
                string n = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (string.IsNullOrWhiteSpace(n) || n.Length > 31 || n.IndexOfAny("[]:*?/\\".ToCharArray()) >= 0 || n.StartsWith("'") || n.EndsWith("'"))
                    throw A1.Fail("That sheet name is not valid: " + n);
                if (Book.SheetList.Any(s => s != this && string.Equals(s.Name, n, StringComparison.OrdinalIgnoreCase)))
                    throw A1.Fail("That sheet name is already taken: " + n);
                _name = n;
            }
        }

        public int Index => Book.SheetList.IndexOf((Worksheet)this) + 1;
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;

        internal Area UsedArea => Grid.Used();
        private SheetRange All(SheetRange.Kind kind) => new SheetRange((Worksheet)this, new Area(1, 1, A1.MaxRows, A1.MaxCols), kind);
        public Range Cells => All(SheetRange.Kind.Cells);
        public Range Rows => All(SheetRange.Kind.Rows);
        public Range Columns => All(SheetRange.Kind.Columns);
        public Range UsedRange => new SheetRange((Worksheet)this, UsedArea ?? new Area(1, 1, 1, 1));
        public RangeIndexer Range => new RangeIndexer(get_Range);
        public Range get_Range(object Cell1, object Cell2 = null) => Cells.get_Range(Cell1, Cell2);
        public Range CircularReference => null;

        public Names Names => new NameCollection(Book, (Worksheet)this);
        public ListObjects ListObjects => new ListObjects((Worksheet)this);
        public Shapes Shapes { get; } = new Shapes();

        public dynamic AutoFilter => SheetFilter;
        public bool AutoFilterMode => SheetFilter != null;
        public bool FilterMode => SheetFilter?.Filters.Cast<Filter>().Any(f => f.On) ?? false;
        public void ShowAllData()
        {
            if (!FilterMode) throw A1.Fail("ShowAllData method of Worksheet class failed");
            SheetFilter.ShowAllData();
        }

        public dynamic PivotTables(object Index = null)
        {
            var tables = new PivotTables();
            if (A1.IsMissing(Index)) return tables;
            throw A1.Fail("Unable to get the PivotTables property: no pivot table " + Index);
        }

        /// <summary>The sheet's embedded charts, or one of them by 1-based index or name.</summary>
        public dynamic ChartObjects(object Index = null)
        {
            var charts = new ChartObjects((Worksheet)this);
            return A1.IsMissing(Index) ? charts : (object)charts.Item(Index);
        }

        public void Activate() => Book.ActiveWorksheet = (Worksheet)this;
        public void Select(object Replace = null) => Activate();

        public void Copy(object Before = null, object After = null) => Book.CopySheet((Worksheet)this, Before as Worksheet, After as Worksheet);

        public void Delete() => Book.DeleteSheet((Worksheet)this);

        // Protection: a protected sheet refuses edits of locked cells, format changes and row/column inserts and deletes it does not allow.
        public bool ProtectContents { get; private set; }
        public bool ProtectDrawingObjects { get; private set; }
        public bool ProtectScenarios { get; private set; }
        public bool ProtectionMode { get; private set; }
        /// <summary>A copy of the sheet's protection options, so a copy taken before Unprotect still holds them.</summary>
        public Protection Protection => _protection.Clone();

        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null,
            object AllowFormattingCells = null, object AllowFormattingColumns = null, object AllowFormattingRows = null, object AllowInsertingColumns = null,
            object AllowInsertingRows = null, object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            if (ProtectContents && !A1.IsMissing(Password) && _password != null && _password != Convert.ToString(Password)) throw A1.Fail("The password you supplied is not correct.");
            _password = A1.IsMissing(Password) || Convert.ToString(Password) == "" ? _password : Convert.ToString(Password);
            ProtectDrawingObjects = A1.Flag(DrawingObjects, true);
            ProtectContents = A1.Flag(Contents, true);
            ProtectScenarios = A1.Flag(Scenarios, true);
            ProtectionMode = A1.Flag(UserInterfaceOnly, false);
            var p = _protection;
            p.AllowFormattingCells = A1.Flag(AllowFormattingCells, p.AllowFormattingCells);
            p.AllowFormattingColumns = A1.Flag(AllowFormattingColumns, p.AllowFormattingColumns);
            p.AllowFormattingRows = A1.Flag(AllowFormattingRows, p.AllowFormattingRows);
            p.AllowInsertingColumns = A1.Flag(AllowInsertingColumns, p.AllowInsertingColumns);
            p.AllowInsertingRows = A1.Flag(AllowInsertingRows, p.AllowInsertingRows);
            p.AllowInsertingHyperlinks = A1.Flag(AllowInsertingHyperlinks, p.AllowInsertingHyperlinks);
            p.AllowDeletingColumns = A1.Flag(AllowDeletingColumns, p.AllowDeletingColumns);
            p.AllowDeletingRows = A1.Flag(AllowDeletingRows, p.AllowDeletingRows);
            p.AllowSorting = A1.Flag(AllowSorting, p.AllowSorting);
            p.AllowFiltering = A1.Flag(AllowFiltering, p.AllowFiltering);
            p.AllowUsingPivotTables = A1.Flag(AllowUsingPivotTables, p.AllowUsingPivotTables);
        }

        public void Unprotect(object Password = null)
        {
            bool protectedNow = ProtectContents || ProtectDrawingObjects || ProtectScenarios;
            if (protectedNow && _password != null && Convert.ToString(Password) != _password)
                throw A1.Fail("The password you supplied is not correct.");
            ProtectContents = ProtectDrawingObjects = ProtectScenarios = ProtectionMode = false;
            _password = null;
        }

        private bool Locked(SheetRange r) => r.Parts.Any(a => a.CellCount > 200000 || Enumerable.Range(a.R1, a.Rows).Any(row => Enumerable.Range(a.C1, a.Cols).Any(c => Grid.Get(row, c)?.Locked ?? true)));

        internal void CheckContents(SheetRange r)
        {
            if (ProtectContents && Locked(r)) throw A1.Fail("The cell or chart you're trying to change is on a protected sheet.");
        }

        internal void CheckFormat(SheetRange r)
        {
            if (ProtectContents && !_protection.AllowFormattingCells && !_protection.AllowFormattingRows && !_protection.AllowFormattingColumns)
                throw A1.Fail("The cell or chart you're trying to change is on a protected sheet.");
        }

        internal Name FindName(string text)
        {
            string local = A1.SplitSheet(text, out string sheet);
            var scoped = sheet != null ? Book.SheetNamed(sheet) : (Worksheet)this;
            return Book.NameList.FirstOrDefault(n => n.Scope == scoped && n.Is(local))
                ?? (sheet == null ? Book.NameList.FirstOrDefault(n => n.Scope == null && n.Is(local)) : null);
        }

        internal ListObject TableAt(int r, int c) => Tables.FirstOrDefault(t => t.Area.Contains(r, c));

        /// <summary>
        /// Inserts (count &gt; 0) or deletes (count &lt; 0) cells at start along rows (or columns) across the band cross1..cross2,
        /// then moves every range, name and table of the workbook that points at the moved cells, as Excel does.
        /// </summary>
        internal void ShiftCells(bool rows, int start, int count, int cross1, int cross2)
        {
            bool whole = cross1 == 1 && cross2 == (rows ? A1.MaxCols : A1.MaxRows);
            if (ProtectContents)
            {
                bool allowed = whole && (count > 0 ? (rows ? _protection.AllowInsertingRows : _protection.AllowInsertingColumns) : (rows ? _protection.AllowDeletingRows : _protection.AllowDeletingColumns));
                if (!allowed) throw A1.Fail("The cell or chart you're trying to change is on a protected sheet.");
            }
            foreach (var t in Tables)
            {
                Area a = t.Area;
                int x1 = rows ? a.C1 : a.R1, x2 = rows ? a.C2 : a.R2, hi = rows ? a.R2 : a.C2;
                bool crosses = x2 >= cross1 && x1 <= cross2 && (x1 < cross1 || x2 > cross2);
                if (crosses && hi >= start) throw A1.Fail("This operation is not allowed. The operation is attempting to shift cells in a table on your worksheet.");
            }
            Grid.Shift(rows, start, count, cross1, cross2);
            _live.RemoveAll(w => !w.TryGetTarget(out _));
            foreach (var w in _live)
                if (w.TryGetTarget(out var r)) r.Parts.RemoveAll(p => !p.Shift(rows, start, count, cross1, cross2));
            foreach (var n in Book.NameList.Where(n => n.RefSheet == this && n.RefAreas != null))
            {
                n.RefAreas.RemoveAll(p => !p.Shift(rows, start, count, cross1, cross2));
                if (n.RefAreas.Count == 0) { n.RefAreas = null; n.Formula = "=" + A1.QuoteSheet(Name) + "!#REF!"; }
            }
            foreach (var sheet in Book.SheetList)
                foreach (var cell in sheet.Grid.Cells.Values.Where(c => c.Formula != null))
                    cell.Formula = A1.AdjustFormula(cell.Formula, Name, sheet == this, rows, start, count, cross1, cross2);
            Tables.RemoveAll(t => !t.Area.Shift(rows, start, count, cross1, cross2));
            if (!ActiveCellArea.Shift(rows, start, count, cross1, cross2)) ActiveCellArea = new Area(1, 1, 1, 1);
        }

        internal void CopyContentFrom(_Worksheet src)
        {
            Grid = src.Grid.Clone();
            Visible = src.Visible;
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook book, string name) : base(book, name) { }
        public override string ToString() => Name;
    }

    /// <summary>Protection options of a sheet (Excel's Protection object).</summary>
    public class Protection
    {
        public bool AllowFormattingCells { get; internal set; }
        public bool AllowFormattingColumns { get; internal set; }
        public bool AllowFormattingRows { get; internal set; }
        public bool AllowInsertingColumns { get; internal set; }
        public bool AllowInsertingRows { get; internal set; }
        public bool AllowInsertingHyperlinks { get; internal set; }
        public bool AllowDeletingColumns { get; internal set; }
        public bool AllowDeletingRows { get; internal set; }
        public bool AllowSorting { get; internal set; }
        public bool AllowFiltering { get; internal set; }
        public bool AllowUsingPivotTables { get; internal set; }
        internal Protection Clone() => (Protection)MemberwiseClone();
    }

    /// <summary>The stand-in holds no drawing objects, so a sheet's Shapes is always empty.</summary>
    public class Shapes : IEnumerable
    {
        private readonly List<Shape> _shapes = new List<Shape>();
        public int Count => _shapes.Count;
        public Shape Item(object Index)
        {
            var s = Index is string n ? _shapes.FirstOrDefault(x => x.Name == n) : (Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= _shapes.Count ? _shapes[Convert.ToInt32(Index) - 1] : null);
            return s ?? throw new ArgumentException("The item with the specified name wasn't found.");
        }
        public IEnumerator GetEnumerator() => _shapes.ToList().GetEnumerator();
    }

    public class Shape
    {
        public string Name { get; set; }
        public void Delete() => throw new NotImplementedException("The Office stand-in holds no shapes");
    }

    /// <summary>The stand-in holds no pivot tables: the collection is always empty.</summary>
    public class PivotTables : IEnumerable
    {
        public int Count => 0;
        public IEnumerator GetEnumerator() { yield break; }
    }

    public class PivotTable
    {
        public string Name => throw new NotImplementedException("The Office stand-in holds no pivot tables");
        public dynamic SourceData => throw new NotImplementedException("The Office stand-in holds no pivot tables");
        public bool RefreshTable() => throw new NotImplementedException("The Office stand-in holds no pivot tables");
    }

    /// <summary>A pivot field's settings, held as plain values (the stand-in builds no pivot tables itself).</summary>
    public class PivotField
    {
        public string AutoSortField { get; set; }
        public int AutoSortOrder { get; set; }
        public XlPivotFieldCalculation Calculation { get; set; } = XlPivotFieldCalculation.xlNoAdditionalCalculation;
        public XlPivotFieldDataType DataType { get; set; } = XlPivotFieldDataType.xlText;
        public bool EnableItemSelection { get; set; } = true;
        public bool EnableMultiplePageItems { get; set; }
        public XlConsolidationFunction Function { get; set; } = XlConsolidationFunction.xlSum;
        public string NumberFormat { get; set; } = "General";
        public XlPivotFieldOrientation Orientation { get; set; } = XlPivotFieldOrientation.xlHidden;
        public dynamic Position { get; set; } = 1;
        public string SubtotalName { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The embedded charts of a sheet. A chart here holds only its name and title: nothing is plotted,
    /// and a chart does not come along when its sheet is copied.
    /// </summary>
    public class ChartObjects : IEnumerable
    {
        private readonly Worksheet _sheet;
        internal ChartObjects(Worksheet sheet) { _sheet = sheet; }

        public int Count => _sheet.Charts.Count;

        /// <summary>A new empty chart named "Chart N" (the position and size are not kept).</summary>
        public ChartObject Add(double Left, double Top, double Width, double Height)
        {
            int i = 1;
            while (_sheet.Charts.Any(c => c.Name == "Chart " + i)) i++;
            var chart = new ChartObject(_sheet, "Chart " + i);
            _sheet.Charts.Add(chart);
            return chart;
        }

        public ChartObject Item(object Index) => (Index is string n
            ? _sheet.Charts.FirstOrDefault(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase))
            : _sheet.Charts.ElementAtOrDefault(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1)) ?? throw A1.BadIndex(Convert.ToString(Index));

        public IEnumerator GetEnumerator() => _sheet.Charts.ToList().GetEnumerator();
    }

    public class ChartObject
    {
        private readonly Worksheet _sheet;
        internal ChartObject(Worksheet sheet, string name)
        {
            _sheet = sheet;
            Name = name;
            Chart = new Chart(this);
        }

        public dynamic Parent => _sheet;
        public string Name { get; set; }
        public Chart Chart { get; }
        /// <summary>Selecting, activating and copying as a picture do nothing here (there is no window or clipboard picture).</summary>
        public dynamic Select(object Replace = null) => true;
        public dynamic Activate() => true;
        public dynamic CopyPicture(XlPictureAppearance Appearance = XlPictureAppearance.xlPrinter, XlCopyPictureFormat Format = XlCopyPictureFormat.xlPicture) => true;
        public dynamic Delete() => _sheet.Charts.Remove(this);
    }

    public class Chart
    {
        private readonly ChartTitleStandIn _title = new ChartTitleStandIn();
        internal Chart(ChartObject host) { Parent = host; }

        /// <summary>The chart object that holds the chart.</summary>
        public dynamic Parent { get; }
        public bool HasTitle { get; set; }
        /// <summary>Excel refuses the title of a chart that has none.</summary>
        public dynamic ChartTitle => HasTitle ? _title : throw A1.Fail("Unable to get the ChartTitle property of the Chart class");
    }

    /// <summary>A chart's title (Excel's ChartTitle; ExcelExtensions declares that interface name itself).</summary>
    public sealed class ChartTitleStandIn
    {
        public string Text { get; set; } = "Chart Title";
    }

    public class FormatCondition
    {
        public dynamic Delete() => throw new NotImplementedException("The Office stand-in holds no conditional formats");
    }
}
