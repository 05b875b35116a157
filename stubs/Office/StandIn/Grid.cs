// Stands in for the Office host (Excel): the sparse cell grid behind a stand-in worksheet. Not a rebuild of Excel.
using System;
using System.Collections.Generic;
using System.Linq;

namespace OfficeStandIn
{
    /// <summary>What one cell holds. Formulas are kept as text and never evaluated.</summary>
    internal sealed class Cell
    {
        public object Value;
        public string Formula;
        public bool ArrayFormula;
        public string NumberFormat = "General";
        public bool Bold;
        public object FontColor;
        public object InteriorColor;
        public bool Locked = true;

        public bool HasContent => Value != null || Formula != null;
        public bool HasFormat => NumberFormat != "General" || Bold || FontColor != null || InteriorColor != null || !Locked;
        public bool IsEmpty => !HasContent && !HasFormat;
        public Cell Clone() => (Cell)MemberwiseClone();
        public void CopyFormatFrom(Cell s)
        {
            NumberFormat = s?.NumberFormat ?? "General"; Bold = s?.Bold ?? false; FontColor = s?.FontColor; InteriorColor = s?.InteriorColor; Locked = s?.Locked ?? true;
        }
    }

    /// <summary>Height, width, hidden state and outline level of one row or column.</summary>
    internal sealed class Line
    {
        public bool Hidden;
        public double? Size;
        public int Outline = 1;
        public bool IsDefault => !Hidden && Size == null && Outline == 1;
        public Line Clone() => (Line)MemberwiseClone();
    }

    internal sealed class Grid
    {
        public Dictionary<long, Cell> Cells = new Dictionary<long, Cell>();
        public Dictionary<int, Line> Rows = new Dictionary<int, Line>();
        public Dictionary<int, Line> Cols = new Dictionary<int, Line>();

        static long Key(int r, int c) => ((long)r << 16) | (uint)c;
        static int RowOf(long k) => (int)(k >> 16);
        static int ColOf(long k) => (int)(k & 0xFFFF);

        public Cell Get(int r, int c) => Cells.TryGetValue(Key(r, c), out var cell) ? cell : null;

        public Cell Edit(int r, int c)
        {
            long k = Key(r, c);
            if (!Cells.TryGetValue(k, out var cell)) Cells[k] = cell = new Cell();
            return cell;
        }

        public void Set(int r, int c, Cell cell)
        {
            if (cell == null || cell.IsEmpty) Cells.Remove(Key(r, c)); else Cells[Key(r, c)] = cell;
        }

        public void Tidy(int r, int c)
        {
            long k = Key(r, c);
            if (Cells.TryGetValue(k, out var cell) && cell.IsEmpty) Cells.Remove(k);
        }

        /// <summary>The cells inside an area, without visiting the empty ones.</summary>
        public IEnumerable<KeyValuePair<(int r, int c), Cell>> In(Area a)
        {
            if (a.CellCount <= Cells.Count)
            {
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        var cell = Get(r, c);
                        if (cell != null) yield return new KeyValuePair<(int, int), Cell>((r, c), cell);
                    }
                yield break;
            }
            foreach (var kv in Cells.ToList())
            {
                int r = RowOf(kv.Key), c = ColOf(kv.Key);
                if (a.Contains(r, c)) yield return new KeyValuePair<(int, int), Cell>((r, c), kv.Value);
            }
        }

        public Line Row(int r, bool edit) => LineOf(Rows, r, edit);
        public Line Col(int c, bool edit) => LineOf(Cols, c, edit);

        static Line LineOf(Dictionary<int, Line> d, int i, bool edit)
        {
            if (d.TryGetValue(i, out var l)) return l;
            l = new Line();
            if (edit) d[i] = l;
            return l;
        }

        /// <summary>The smallest area holding every cell with content or format; null for an empty sheet.</summary>
        public Area Used()
        {
            if (Cells.Count == 0) return null;
            int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
            foreach (long k in Cells.Keys)
            {
                int r = RowOf(k), c = ColOf(k);
                r1 = Math.Min(r1, r); r2 = Math.Max(r2, r); c1 = Math.Min(c1, c); c2 = Math.Max(c2, c);
            }
            return new Area(r1, c1, r2, c2);
        }

        /// <summary>Moves the cells of the band cross1..cross2 as an insert (count &gt; 0) or delete (count &lt; 0) at start.</summary>
        public void Shift(bool rows, int start, int count, int cross1, int cross2)
        {
            var moved = new Dictionary<long, Cell>();
            int max = rows ? A1.MaxRows : A1.MaxCols;
            foreach (var kv in Cells)
            {
                int r = RowOf(kv.Key), c = ColOf(kv.Key);
                int along = rows ? r : c, across = rows ? c : r;
                if (across < cross1 || across > cross2 || along < start) { moved[kv.Key] = kv.Value; continue; }
                if (count < 0 && along < start - count) continue;
                int to = along + count;
                if (to > max) continue;
                moved[rows ? Key(to, c) : Key(r, to)] = kv.Value;
            }
            Cells = moved;
            bool whole = cross1 == 1 && cross2 == (rows ? A1.MaxCols : A1.MaxRows);
            if (!whole) return;
            var lines = rows ? Rows : Cols;
            var shifted = new Dictionary<int, Line>();
            foreach (var kv in lines)
            {
                if (kv.Key < start) { shifted[kv.Key] = kv.Value; continue; }
                if (count < 0 && kv.Key < start - count) continue;
                if (kv.Key + count <= max) shifted[kv.Key + count] = kv.Value;
            }
            if (rows) Rows = shifted; else Cols = shifted;
        }

        public Grid Clone()
        {
            var g = new Grid();
            foreach (var kv in Cells) g.Cells[kv.Key] = kv.Value.Clone();
            foreach (var kv in Rows) g.Rows[kv.Key] = kv.Value.Clone();
            foreach (var kv in Cols) g.Cols[kv.Key] = kv.Value.Clone();
            return g;
        }
    }
}
