// Stands in for the Office host (Excel interop Workbook, Sheets, Styles, connections): the in-memory workbook with the members the add-in library calls. Not a rebuild of Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal readonly List<Worksheet> SheetList = new List<Worksheet>();
        internal readonly List<DefinedName> NameList = new List<DefinedName>();
        internal Worksheet ActiveWorksheet;
        private readonly List<Style> _styles = new List<Style> { new Style("Normal") };

        internal Workbook(Application app, string name)
        {
            Application = app;
            Name = name;
            FullName = name;
        }

        public Application Application { get; }
        public dynamic Parent => Application;
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string Path => System.IO.Path.GetDirectoryName(FullName) ?? "";
        public bool Saved { get; set; } = true;
        public bool ForceFullCalculation { get; set; }
        public bool ProtectStructure { get; private set; }
        public Sheets Sheets => new Sheets(this);
        public Worksheets Worksheets => new Worksheets(this);
        public Names Names => new NameCollection(this, null);
        public dynamic ActiveSheet => ActiveWorksheet;
        public Styles Styles => new Styles(_styles);
        /// <summary>The stand-in holds no data connections: enumerating gives nothing.</summary>
        public dynamic Connections => new List<WorkbookConnection>();

        public void Activate() => Application.ActiveWorkbookInternal = this;
        public void Save() => Saved = true;

        /// <summary>Takes the new name and path; nothing is written to disk.</summary>
        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null, object ReadOnlyRecommended = null,
            object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange, object ConflictResolution = null, object AddToMru = null,
            object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            if (!A1.IsMissing(Filename))
            {
                FullName = Convert.ToString(Filename, CultureInfo.InvariantCulture);
                Name = System.IO.Path.GetFileName(FullName.Replace('\\', '/'));
            }
            Saved = true;
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null) => Application.CloseWorkbook(this);
        public void RefreshAll() { }
        public void Protect(object Password = null, object Structure = null, object Windows = null) => ProtectStructure = A1.Flag(Structure, true);
        public void Unprotect(object Password = null) => ProtectStructure = false;

        internal Worksheet SheetNamed(string name) => SheetList.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        internal string NextSheetName()
        {
            int i = 1;
            while (SheetNamed("Sheet" + i) != null) i++;
            return "Sheet" + i;
        }

        internal Worksheet AddSheet(Worksheet before, Worksheet after, string name = null)
        {
            if (ProtectStructure) throw A1.Fail("Workbook is protected and cannot be changed.");
            var ws = new Worksheet(this, name ?? NextSheetName());
            int at = after != null ? SheetList.IndexOf(after) + 1 : before != null ? SheetList.IndexOf(before) : (ActiveWorksheet != null ? SheetList.IndexOf(ActiveWorksheet) : SheetList.Count);
            SheetList.Insert(Math.Max(0, Math.Min(at, SheetList.Count)), ws);
            ActiveWorksheet = ws;
            return ws;
        }

        /// <summary>Copies a sheet as Excel does: cells, tables (renamed), its own names, and workbook names that point at it as names of the copy.</summary>
        internal void CopySheet(Worksheet src, Worksheet before, Worksheet after)
        {
            if (before == null && after == null) after = src;
            string baseName = src.Name, name;
            int i = 2;
            do { name = baseName + " (" + i++ + ")"; } while (SheetNamed(name) != null);
            var copy = AddSheet(before, after, name);
            copy.CopyContentFrom(src);
            foreach (var t in src.Tables) copy.Tables.Add(new ListObject(copy, t.Area.Clone(), UniqueTableName(t.Name + "_")) { ShowTotals = t.ShowTotals, TableStyle = t.TableStyle });
            foreach (var n in NameList.Where(n => n.Scope == src || (n.Scope == null && n.RefSheet == src)).ToList())
                NameList.Add(n.CopyTo(copy, src));
        }

        internal void DeleteSheet(Worksheet ws)
        {
            if (ProtectStructure) throw A1.Fail("Workbook is protected and cannot be changed.");
            if (SheetList.Count(s => s.Visible == XlSheetVisibility.xlSheetVisible && s != ws) == 0) throw A1.Fail("A workbook must contain at least one visible worksheet.");
            SheetList.Remove(ws);
            NameList.RemoveAll(n => n.Scope == ws);
            foreach (var n in NameList.Where(n => n.RefSheet == ws)) n.LoseSheet();
            if (ActiveWorksheet == ws) ActiveWorksheet = SheetList.FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible);
        }

        internal string UniqueTableName(string prefix)
        {
            int i = 1;
            while (HasTableOrName(prefix + i)) i++;
            return prefix + i;
        }

        internal bool HasTableOrName(string name) =>
            SheetList.SelectMany(s => s.Tables).Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
            || NameList.Any(n => n.Scope == null && n.Is(name));

        /// <summary>The name whose reference is exactly this range (workbook names first), or null.</summary>
        internal Name NameOf(SheetRange r)
        {
            bool Same(DefinedName n) => n.RefSheet == r.Sheet && n.RefAreas != null && n.RefAreas.Count == r.Parts.Count
                && n.RefAreas.Zip(r.Parts, (x, y) => x.R1 == y.R1 && x.R2 == y.R2 && x.C1 == y.C1 && x.C2 == y.C2).All(b => b);
            return NameList.FirstOrDefault(n => n.Scope == null && Same(n)) ?? NameList.FirstOrDefault(Same);
        }

        public override string ToString() => Name;
    }

    /// <summary>The sheets of a workbook, indexed from 1 or by name.</summary>
    public class Sheets : IEnumerable
    {
        internal readonly Workbook Book;
        internal Sheets(Workbook book) { Book = book; }

        public int Count => Book.SheetList.Count;
        public dynamic this[object Index] => At(Index);

        private Worksheet At(object index)
        {
            if (index is string s) return Book.SheetNamed(s) ?? throw A1.BadIndex(s);
            int i = Convert.ToInt32(index, CultureInfo.InvariantCulture);
            if (i < 1 || i > Book.SheetList.Count) throw A1.BadIndex(i.ToString(CultureInfo.InvariantCulture));
            return Book.SheetList[i - 1];
        }

        /// <summary>Adds Count new sheets before or after the given sheet (before the active sheet when neither is given) and returns the last one.</summary>
        public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            int n = A1.IsMissing(Count) ? 1 : Convert.ToInt32(Count, CultureInfo.InvariantCulture);
            Worksheet ws = null;
            for (int i = 0; i < n; i++) ws = Book.AddSheet(Before as Worksheet, ws ?? After as Worksheet);
            return ws;
        }

        public IEnumerator GetEnumerator() => Book.SheetList.ToList().GetEnumerator();
    }

    public class Worksheets : Sheets
    {
        internal Worksheets(Workbook book) : base(book) { }
    }

    public class Styles : IEnumerable
    {
        private readonly List<Style> _styles;
        internal Styles(List<Style> styles) { _styles = styles; }
        public int Count => _styles.Count;
        public Style this[object Index] => Index is string s
            ? _styles.FirstOrDefault(x => string.Equals(x.Name, s, StringComparison.OrdinalIgnoreCase)) ?? throw A1.BadIndex(s)
            : _styles.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw A1.BadIndex(Convert.ToString(Index));
        public Style Add(string Name, object BasedOn = null)
        {
            if (_styles.Any(x => string.Equals(x.Name, Name, StringComparison.OrdinalIgnoreCase))) throw A1.Fail("A style with that name already exists");
            var s = new Style(Name);
            _styles.Add(s);
            return s;
        }
        public IEnumerator GetEnumerator() => _styles.ToList().GetEnumerator();
    }

    public class Style
    {
        internal Style(string name) { Name = name; }
        public string Name { get; }
        public dynamic NumberFormat { get; set; } = "General";
        public override string ToString() => Name;
    }

    /// <summary>The stand-in holds no data connections, so none is ever handed out.</summary>
    public class WorkbookConnection
    {
        public string Name { get; set; }
        public void Refresh() => throw new NotImplementedException("The Office stand-in holds no data connections");
    }
}
