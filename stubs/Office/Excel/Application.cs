// Stands in for the Office host (Excel interop Application, Workbooks, Window): the application of the in-memory workbook. Not a rebuild of Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>An Excel application held in memory; new Application() starts with no workbook open.</summary>
    public class Application
    {
        internal readonly List<Workbook> Books = new List<Workbook>();
        internal Workbook ActiveWorkbookInternal;
        internal (SheetRange range, bool cut) Clipboard;

        public Application()
        {
            Workbooks = new Workbooks(this);
            ActiveWindow = new Window();
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => ActiveWorkbookInternal;
        public dynamic ActiveSheet => ActiveWorkbook?.ActiveWorksheet;
        public Range ActiveCell => ActiveWorkbook?.ActiveWorksheet is Worksheet ws ? new SheetRange(ws, ws.ActiveCellArea) : null;
        public dynamic Selection => ActiveWorkbook?.ActiveWorksheet is Worksheet ws ? (object)(ws.SelectionRange?.Parts.Count > 0 ? ws.SelectionRange : ActiveCell) : null;
        /// <summary>No chart is ever active here (activating a chart object does nothing).</summary>
        public Chart ActiveChart => null;
        public Window ActiveWindow { get; }
        public Names Names => ActiveWorkbook?.Names ?? throw A1.Fail("No workbook is open");
        public Sheets Worksheets => ActiveWorkbook?.Worksheets ?? throw A1.Fail("No workbook is open");
        public Sheets Sheets => ActiveWorkbook?.Sheets ?? throw A1.Fail("No workbook is open");

        public bool AskToUpdateLinks { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public XlMousePointer Cursor { get; set; } = XlMousePointer.xlDefault;
        public string Version => "16.0";

        /// <summary>The cells that all the given ranges share, or null when they share none.</summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null)
        {
            var ranges = new[] { Arg1, Arg2, Arg3 as Range, Arg4 as Range }.Where(r => r != null).Cast<SheetRange>().ToList();
            if (ranges.Any(r => r.Sheet != ranges[0].Sheet)) throw A1.Fail("Intersect method of Application class failed");
            List<Area> common = ranges[0].Parts.Select(a => a.Clone()).ToList();
            foreach (var r in ranges.Skip(1))
                common = common.SelectMany(a => r.Parts.Select(b => Area.Intersect(a, b))).Where(a => a != null).ToList();
            return common.Count == 0 ? null : new SheetRange(ranges[0].Sheet, common);
        }

        internal void CloseWorkbook(Workbook wb)
        {
            Books.Remove(wb);
            if (ActiveWorkbookInternal == wb) ActiveWorkbookInternal = Books.LastOrDefault();
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _app;
        internal Workbooks(Application app) { _app = app; }

        public int Count => _app.Books.Count;
        public Workbook this[object Index] => Index is string s
            ? _app.Books.FirstOrDefault(b => string.Equals(b.Name, s, StringComparison.OrdinalIgnoreCase)) ?? throw A1.BadIndex(s)
            : _app.Books.ElementAtOrDefault(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1) ?? throw A1.BadIndex(Convert.ToString(Index));

        /// <summary>A new workbook "BookN" with one sheet "Sheet1"; it becomes the active workbook.</summary>
        public Workbook Add(object Template = null)
        {
            int n = 1;
            while (_app.Books.Any(b => b.Name == "Book" + n)) n++;
            var wb = new Workbook(_app, "Book" + n);
            wb.AddSheet(null, null);
            _app.Books.Add(wb);
            _app.ActiveWorkbookInternal = wb;
            return wb;
        }

        public IEnumerator GetEnumerator() => _app.Books.ToList().GetEnumerator();
    }

    public class Window
    {
        public bool FreezePanes { get; set; }
    }
}
