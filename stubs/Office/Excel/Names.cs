// Stands in for the Office host (Excel interop Name, Names, IName): workbook- and sheet-scoped defined names of the in-memory workbook. Not a rebuild of Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public interface Name
    {
        Application Application { get; }
        dynamic Parent { get; }
        int Index { get; }
        bool Visible { get; set; }
        XlXLMMacroType MacroType { get; set; }
        string Comment { get; set; }
        string Name { get; set; }
        dynamic RefersTo { get; set; }
        dynamic RefersToR1C1 { get; }
        string Value { get; set; }
        Range RefersToRange { get; }
        void Delete();
    }
}

namespace OfficeStandIn
{
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// A defined name. It refers either to cells of a sheet (kept as areas that move with inserted and deleted cells)
    /// or to a formula text such as "=123" or "=Sheet1!#REF!".
    /// </summary>
    public sealed class DefinedName : Name
    {
        private readonly Workbook _book;
        internal Worksheet Scope;
        internal string Local;
        internal Worksheet RefSheet;
        internal List<Area> RefAreas;
        internal string Formula;

        internal DefinedName(Workbook book, Worksheet scope, string local)
        {
            _book = book;
            Scope = scope;
            Local = local;
        }

        internal bool Is(string local) => string.Equals(Local, local, StringComparison.OrdinalIgnoreCase);

        public Application Application => _book.Application;
        public dynamic Parent => (object)Scope ?? _book;
        public int Index => new NameCollection(_book, null).Ordered().IndexOf(this) + 1;
        public bool Visible { get; set; } = true;
        public XlXLMMacroType MacroType { get; set; } = XlXLMMacroType.xlNotXLM;
        public string Comment { get; set; } = "";

        /// <summary>A sheet-scoped name reads as "Sheet1!name", as in Excel.</summary>
        public string Name
        {
            get => Scope != null ? A1.QuoteSheet(Scope.Name) + "!" + Local : Local;
            set
            {
                string local = A1.SplitSheet(Convert.ToString(value, CultureInfo.InvariantCulture), out _);
                NameCollection.Validate(local);
                if (_book.NameList.Any(n => n != this && n.Scope == Scope && n.Is(local))) throw A1.Fail("The name already exists: " + local);
                Local = local;
            }
        }

        public dynamic RefersTo
        {
            get
            {
                if (RefAreas == null) return Formula;
                string sheet = A1.QuoteSheet(RefSheet.Name);
                return "=" + string.Join(",", RefAreas.Select(a => sheet + "!" + A1.Format(a, true, true)));
            }
            set => Set(value);
        }

        public dynamic RefersToR1C1
        {
            get
            {
                if (RefAreas == null) return Formula;
                string sheet = A1.QuoteSheet(RefSheet.Name);
                return "=" + string.Join(",", RefAreas.Select(a => sheet + "!" + A1.FormatR1C1(a, true, true, 1, 1)));
            }
        }

        public string Value
        {
            get => (string)RefersTo;
            set => Set(value);
        }

        /// <summary>The cells the name refers to; Excel throws when the name is not a reference.</summary>
        public Range RefersToRange => RefAreas != null ? new SheetRange(RefSheet, RefAreas) : throw A1.Fail("The name does not refer to a range: " + Name);

        public void Delete() => _book.NameList.Remove(this);

        internal void Set(object refersTo)
        {
            if (refersTo is SheetRange r)
            {
                RefSheet = r.Sheet; RefAreas = r.Parts.Select(p => p.Clone()).ToList(); Formula = null;
                return;
            }
            string text = Convert.ToString(refersTo, CultureInfo.InvariantCulture) ?? "";
            if (!text.StartsWith("=")) text = "=" + text;
            if (TryParseReference(text.Substring(1), out var sheet, out var areas))
            {
                RefSheet = sheet; RefAreas = areas; Formula = null;
                return;
            }
            RefSheet = null; RefAreas = null; Formula = text;
        }

        private bool TryParseReference(string text, out Worksheet sheet, out List<Area> areas)
        {
            sheet = null; areas = new List<Area>();
            foreach (string part in SplitOutsideQuotes(text))
            {
                string address = A1.SplitSheet(part, out string sheetName);
                Worksheet s = sheetName != null ? _book.SheetNamed(sheetName) : (Scope ?? _book.ActiveWorksheet);
                Area a = A1.ParseArea(address);
                if (s == null || a == null || (sheet != null && s != sheet)) return false;
                sheet = s;
                areas.Add(a);
            }
            return sheet != null;
        }

        private static IEnumerable<string> SplitOutsideQuotes(string text)
        {
            int start = 0; bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'') quoted = !quoted;
                else if (text[i] == ',' && !quoted) { yield return text.Substring(start, i - start); start = i + 1; }
            }
            yield return text.Substring(start);
        }

        /// <summary>The sheet the name pointed at is gone: Excel writes #REF! in place of the sheet.</summary>
        internal void LoseSheet()
        {
            if (RefAreas == null) return;
            Formula = "=" + string.Join(",", RefAreas.Select(a => "#REF!" + A1.Format(a, true, true)));
            RefAreas = null; RefSheet = null;
        }

        internal DefinedName CopyTo(Worksheet copy, Worksheet src)
        {
            var n = new DefinedName(_book, copy, Local) { Visible = Visible, MacroType = MacroType, Comment = Comment, Formula = Formula };
            if (RefAreas != null) { n.RefSheet = RefSheet == src ? copy : RefSheet; n.RefAreas = RefAreas.Select(a => a.Clone()).ToList(); }
            return n;
        }

        public override string ToString() => Name;
    }
}

namespace OfficeStandIn
{
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Names seen from a workbook (all its names; Item looks for workbook names, or "Sheet1!name" for a sheet's)
    /// or from a worksheet (that sheet's own names).
    /// </summary>
    public sealed class NameCollection : Names
    {
        private readonly Workbook _book;
        private readonly Worksheet _sheet;

        internal NameCollection(Workbook book, Worksheet sheet) { _book = book; _sheet = sheet; }

        internal List<DefinedName> Ordered() => _book.NameList.Where(n => _sheet == null || n.Scope == _sheet)
            .OrderBy(n => n.Local, StringComparer.OrdinalIgnoreCase).ThenBy(n => n.Scope?.Index ?? 0).ToList();

        public int Count => Ordered().Count;

        internal static void Validate(string local)
        {
            if (string.IsNullOrWhiteSpace(local) || !Regex.IsMatch(local, @"^[A-Za-z_\\][A-Za-z0-9_.\\?]*$")
                || A1.ParseArea(local) != null || Regex.IsMatch(local, @"^[RrCc]$|^[Rr]\d*[Cc]\d*$"))
                throw A1.Fail("The name that you entered is not valid: " + local);
        }

        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            object key = A1.IsMissing(Index) ? IndexLocal : Index;
            DefinedName found;
            if (!A1.IsMissing(key) && !(key is string))
            {
                int i = Convert.ToInt32(key, CultureInfo.InvariantCulture);
                var all = Ordered();
                found = i >= 1 && i <= all.Count ? all[i - 1] : null;
            }
            else if (!A1.IsMissing(key))
            {
                string local = A1.SplitSheet((string)key, out string sheetName);
                Worksheet scope = sheetName != null ? _book.SheetNamed(sheetName) : _sheet;
                found = _book.NameList.FirstOrDefault(n => n.Scope == scope && n.Is(local));
            }
            else
            {
                string text = Convert.ToString(RefersTo, CultureInfo.InvariantCulture);
                found = Ordered().FirstOrDefault(n => string.Equals((string)n.RefersTo, text, StringComparison.OrdinalIgnoreCase));
            }
            return found ?? throw A1.Fail("The name was not found.");
        }

        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null,
            object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            string text = Convert.ToString(A1.IsMissing(Name) ? NameLocal : Name, CultureInfo.InvariantCulture);
            string local = A1.SplitSheet(text ?? "", out string sheetName);
            Validate(local);
            Worksheet scope = sheetName != null ? _book.SheetNamed(sheetName) ?? throw A1.Fail("No sheet " + sheetName) : _sheet;
            var name = _book.NameList.FirstOrDefault(n => n.Scope == scope && n.Is(local));
            if (name == null)
            {
                name = new DefinedName(_book, scope, local);
                _book.NameList.Add(name);
            }
            object target = !A1.IsMissing(RefersTo) ? RefersTo : !A1.IsMissing(RefersToLocal) ? RefersToLocal : RefersToR1C1;
            name.Set(target);
            if (!A1.IsMissing(Visible)) name.Visible = A1.Flag(Visible, true);
            if (!A1.IsMissing(MacroType)) name.MacroType = (XlXLMMacroType)Convert.ToInt32(MacroType, CultureInfo.InvariantCulture);
            return name;
        }

        public IEnumerator GetEnumerator() => Ordered().GetEnumerator();
    }
}

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Excel's Names collection (an interface, as in Excel's interop, so a caller may hand out its own selection of names).</summary>
    public interface Names : IEnumerable
    {
        int Count { get; }
        Name Item(object Index = null, object IndexLocal = null, object RefersTo = null);
        Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null,
            object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null);
    }

    /// <summary>Excel's IName: the shape a project class may implement.</summary>
    public interface IName
    {
        Application Application { get; }
        XlCreator Creator { get; }
        object Parent { get; }
        string _Default { get; }
        int Index { get; }
        string Category { get; set; }
        string CategoryLocal { get; set; }
        string Name { get; set; }
        string NameLocal { get; set; }
        bool Visible { get; set; }
        string Value { get; set; }
        object RefersTo { get; set; }
        object RefersToLocal { get; set; }
        object RefersToR1C1 { get; set; }
        object RefersToR1C1Local { get; set; }
        Range RefersToRange { get; }
        string ShortcutKey { get; set; }
        XlXLMMacroType MacroType { get; set; }
        string Comment { get; set; }
        bool WorkbookParameter { get; set; }
        bool ValidWorkbookParameter { get; }
        void Delete();
    }
}
