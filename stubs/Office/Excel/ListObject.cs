// Stands in for the Office host (Excel interop ListObjects, ListObject, ListColumns, ListColumn, ListRows, ListRow): tables of the in-memory workbook. Not a rebuild of Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public class ListObjects : IEnumerable
    {
        private readonly Worksheet _sheet;
        internal ListObjects(Worksheet sheet) { _sheet = sheet; }

        public int Count => _sheet.Tables.Count;

        public ListObject this[object Index] => Index is string s
            ? _sheet.Tables.FirstOrDefault(t => string.Equals(t.Name, s, StringComparison.OrdinalIgnoreCase)) ?? throw A1.BadIndex(s)
            : _sheet.Tables.ElementAtOrDefault(Convert.ToInt32(Index, CultureInfo.InvariantCulture) - 1) ?? throw A1.BadIndex(Convert.ToString(Index));

        /// <summary>Turns a range into a table: the first row holds the headers (added above when the range has none); a table has at least one data row.</summary>
        public ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null,
            XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null, object TableStyleName = null)
        {
            if (SourceType != XlListObjectSourceType.xlSrcRange || !(Source is SheetRange src) || src.Sheet != _sheet)
                throw new NotImplementedException("The Office stand-in makes tables from a range of the same sheet only");
            Area a = src.First.Clone();
            if (_sheet.Tables.Any(t => Area.Intersect(t.Area, a) != null)) throw A1.Fail("A table cannot overlap another table.");
            if (XlListObjectHasHeaders == XlYesNoGuess.xlNo)
            {
                _sheet.ShiftCells(true, a.R1, 1, a.C1, a.C2);
                a = new Area(a.R1, a.C1, a.R2 + 1, a.C2);
            }
            if (a.Rows == 1) a = new Area(a.R1, a.C1, a.R1 + 1, a.C2);
            var table = new ListObject(_sheet, a, _sheet.Book.UniqueTableName("Table"));
            if (!A1.IsMissing(TableStyleName)) table.TableStyle = TableStyleName;
            _sheet.Tables.Add(table);
            table.FillHeaders();
            return table;
        }

        public IEnumerator GetEnumerator() => _sheet.Tables.ToList().GetEnumerator();
    }

    public class ListObject
    {
        internal readonly Worksheet Sheet;
        internal Area Area;
        private string _name;
        internal readonly AutoFilterStandIn Filter;

        internal ListObject(Worksheet sheet, Area area, string name)
        {
            Sheet = sheet;
            Area = area;
            _name = name;
            Filter = new AutoFilterStandIn(() => new SheetRange(Sheet, Area));
            Sort = new Sort(this);
        }

        public Application Application => Sheet.Application;
        public dynamic Parent => Sheet;
        public string Name
        {
            get => _name;
            set
            {
                string n = Convert.ToString(value, CultureInfo.InvariantCulture);
                NameCollection.Validate(n);
                if (!string.Equals(n, _name, StringComparison.OrdinalIgnoreCase) && Sheet.Book.HasTableOrName(n)) throw A1.Fail("A table or name with that name already exists: " + n);
                _name = n;
            }
        }
        public string DisplayName { get => Name; set => Name = value; }
        public bool ShowTotals { get; set; }
        public bool ShowHeaders => true;
        public bool ShowAutoFilter => true;
        public dynamic TableStyle { get; set; } = "TableStyleMedium2";
        public Sort Sort { get; }
        public dynamic AutoFilter => Filter;

        public Range Range => new SheetRange(Sheet, Area);
        public Range HeaderRowRange => new SheetRange(Sheet, new Area(Area.R1, Area.C1, Area.R1, Area.C2));
        public Range DataBodyRange => Area.Rows > 1 ? new SheetRange(Sheet, new Area(Area.R1 + 1, Area.C1, Area.R2, Area.C2)) : null;
        public ListColumns ListColumns => new ListColumns(this);
        public ListRows ListRows => new ListRows(this);

        /// <summary>Sets the table to a new range; the header row stays where it is.</summary>
        public void Resize(Range Range)
        {
            Area a = ((SheetRange)Range).First;
            if (a.R1 != Area.R1) throw A1.Fail("The header row must stay in the same row.");
            if (Sheet.Tables.Any(t => t != this && Area.Intersect(t.Area, a) != null)) throw A1.Fail("A table cannot overlap another table.");
            Area = a.Rows == 1 ? new Area(a.R1, a.C1, a.R1 + 1, a.C2) : a.Clone();
            FillHeaders();
        }

        /// <summary>Removes the table together with its cells' contents and formats.</summary>
        public void Delete()
        {
            new SheetRange(Sheet, Area).Clear();
            Sheet.Tables.Remove(this);
        }

        public void Unlist() => Sheet.Tables.Remove(this);

        /// <summary>Excel gives every column a unique text header; empty ones become "Column1", "Column2", ...</summary>
        internal void FillHeaders()
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int c = Area.C1; c <= Area.C2; c++)
            {
                var cell = Sheet.Grid.Get(Area.R1, c);
                string h = cell?.Value == null ? "Column" + (c - Area.C1 + 1) : A1.Text(cell.Value);
                string unique = h;
                for (int i = 2; seen.Contains(unique); i++) unique = h + i;
                seen.Add(unique);
                if (cell?.Value is string s && s == unique) continue;
                var edit = Sheet.Grid.Edit(Area.R1, c);
                edit.Value = unique; edit.Formula = null;
            }
        }

        internal string HeaderAt(int col) => A1.Text(Sheet.Grid.Get(Area.R1, col)?.Value);

        /// <summary>A new table row takes the formats of the row above it and the formulas of calculated columns.</summary>
        internal void FillNewRow(int row)
        {
            int from = row - 1 > Area.R1 ? row - 1 : row + 1;
            if (from > Area.R2 || from == row) return;
            for (int c = Area.C1; c <= Area.C2; c++)
            {
                var src = Sheet.Grid.Get(from, c);
                if (src == null) continue;
                var cell = Sheet.Grid.Edit(row, c);
                cell.CopyFormatFrom(src);
                if (src.Formula != null) cell.Formula = A1.ShiftFormula(src.Formula, row - from, 0);
                Sheet.Grid.Tidy(row, c);
            }
        }

        public override string ToString() => Name;
    }

    public class ListColumns : IEnumerable
    {
        private readonly ListObject _t;
        internal ListColumns(ListObject t) { _t = t; }
        public int Count => _t.Area.Cols;

        public ListColumn this[object Index]
        {
            get
            {
                if (Index is string s)
                {
                    for (int c = _t.Area.C1; c <= _t.Area.C2; c++)
                        if (string.Equals(_t.HeaderAt(c), s, StringComparison.OrdinalIgnoreCase)) return new ListColumn(_t, c - _t.Area.C1 + 1);
                    throw A1.BadIndex(s);
                }
                int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (i < 1 || i > Count) throw A1.BadIndex(Convert.ToString(Index));
                return new ListColumn(_t, i);
            }
        }

        /// <summary>Inserts a column at Position (at the end when missing); cells beside the table in its rows move right.</summary>
        public ListColumn Add(object Position = null)
        {
            Area a = _t.Area;
            int p = A1.IsMissing(Position) ? a.Cols + 1 : Convert.ToInt32(Position, CultureInfo.InvariantCulture);
            if (p < 1 || p > a.Cols + 1) throw A1.BadIndex(Convert.ToString(Position));
            int at = a.C1 + p - 1;
            _t.Sheet.ShiftCells(false, at, 1, a.R1, a.R2);
            if (p == a.Cols + 1) _t.Area = new Area(a.R1, a.C1, a.R2, a.C2 + 1);
            else if (p == 1) _t.Area = new Area(a.R1, at, a.R2, _t.Area.C2);
            var seen = new HashSet<string>(Enumerable.Range(_t.Area.C1, _t.Area.Cols).Where(c => c != at).Select(_t.HeaderAt), StringComparer.OrdinalIgnoreCase);
            string h = "Column1";
            for (int i = 2; seen.Contains(h); i++) h = "Column" + i;
            _t.Sheet.Grid.Edit(_t.Area.R1, at).Value = h;
            return new ListColumn(_t, p);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return new ListColumn(_t, i);
        }
    }

    public class ListColumn
    {
        private readonly ListObject _t;
        internal ListColumn(ListObject t, int index) { _t = t; Index = index; }
        private int Col => _t.Area.C1 + Index - 1;

        public int Index { get; }
        public dynamic Parent => _t;
        public string Name
        {
            get => _t.HeaderAt(Col);
            set
            {
                var cell = _t.Sheet.Grid.Edit(_t.Area.R1, Col);
                cell.Value = value; cell.Formula = null;
                _t.FillHeaders();
            }
        }
        public Range Range => new SheetRange(_t.Sheet, new Area(_t.Area.R1, Col, _t.Area.R2, Col));
        public Range DataBodyRange => _t.Area.Rows > 1 ? new SheetRange(_t.Sheet, new Area(_t.Area.R1 + 1, Col, _t.Area.R2, Col)) : null;
        public void Delete()
        {
            if (_t.Area.Cols == 1) throw A1.Fail("A table needs at least one column.");
            _t.Sheet.ShiftCells(false, Col, -1, _t.Area.R1, _t.Area.R2);
        }
        public override string ToString() => Name;
    }

    public class ListRows : IEnumerable
    {
        private readonly ListObject _t;
        internal ListRows(ListObject t) { _t = t; }
        public int Count => _t.Area.Rows - 1;

        public ListRow this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                if (i < 1 || i > Count) throw A1.BadIndex(Convert.ToString(Index));
                return new ListRow(_t, i);
            }
        }

        /// <summary>Inserts a data row at Position (at the end when missing); cells below the table in its columns move down.</summary>
        public ListRow Add(object Position = null, object AlwaysInsert = null)
        {
            Area a = _t.Area;
            int p = A1.IsMissing(Position) ? Count + 1 : Convert.ToInt32(Position, CultureInfo.InvariantCulture);
            if (p < 1 || p > Count + 1) throw A1.BadIndex(Convert.ToString(Position));
            int row = a.R1 + p;
            _t.Sheet.ShiftCells(true, row, 1, a.C1, a.C2);
            if (p == Count + 1 && _t.Area.R2 < row) _t.Area = new Area(a.R1, a.C1, row, a.C2);
            _t.FillNewRow(row);
            return new ListRow(_t, p);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return new ListRow(_t, i);
        }
    }

    public class ListRow
    {
        private readonly ListObject _t;
        internal ListRow(ListObject t, int index) { _t = t; Index = index; }
        public int Index { get; }
        public Range Range => new SheetRange(_t.Sheet, new Area(_t.Area.R1 + Index, _t.Area.C1, _t.Area.R1 + Index, _t.Area.C2));
        public void Delete() => _t.Sheet.ShiftCells(true, _t.Area.R1 + Index, -1, _t.Area.C1, _t.Area.C2);
    }
}
