using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Draw
{
    /// <summary>
    /// Computes a sequence of single-column moves that bring columns into a
    /// target order. Moves are returned in execution order; each moves the
    /// column at a 1-based source position to a 1-based insertion point.
    /// </summary>
    public static class ColumnReorderPlanner
    {
        /// <summary>
        /// targetByPosition[i] = 1-based target position for the column at
        /// source position i+1. Zero or negative entries mean "not requested".
        /// Returns the (source, insertion) moves that realise the order via
        /// extraction + insertion.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<ColumnMove> ComputeMoves(
            System.Collections.Generic.IReadOnlyList<int> targetByPosition)
        {
            var t = targetByPosition.ToList();
            var moves = new List<ColumnMove>();

            // Process the wanted targets in ascending order.
            var wanted = t.Where(x => x > 0).Distinct().OrderBy(x => x).ToList();
            int nextCol = 1; // next expected column position (1-based)
            foreach (var target in wanted)
            {
                // Searching from nextCol-1 skips the columns already placed, so a duplicate target
                // earlier in the list is never picked. If the target is not found, src is -1 and
                // neither branch below runs.
                int src = t.IndexOf(target, (nextCol - 1));
                // Example: [3,1,2] yields the moves (2,1) then (3,2), leaving [1,2,3]. A column
                // already at nextCol needs no move.
                if (src + 1 > nextCol)
                {
                    // Move the wanted column left to the next expected position.
                    t.RemoveAt(src);
                    t.Insert(nextCol - 1, target);
                    moves.Add(new ColumnMove(src + 1, nextCol));
                }
                // nextCol only advances when the target was found at or after it, so later targets
                // pack in from the left.
                if (src >= nextCol - 1)
                    nextCol++;
            }
            return moves;
        }
    }

    /// <summary>Widens column bands over the candidate bands that overlap them.</summary>
    public static class DynamicRangeBandGeometry
    {
        public static System.ValueTuple<int, int> ExpandStructuralColumns(
            int firstCol, int lastCol,
            System.Collections.Generic.IReadOnlyList<System.ValueTuple<int, int>> candidateBands)
        {
            if (candidateBands == null)
                return (firstCol, lastCol);
            int first = firstCol, last = lastCol;
            foreach (var b in candidateBands)
            {
                // The overlap test uses the original firstCol and lastCol, not the widened range.
                // A band that only touches the widened part is not absorbed, since this is a
                // single pass.
                if (b.Item1 > lastCol || b.Item2 < firstCol) continue; // not overlapping
                if (b.Item1 < first) first = b.Item1;
                if (b.Item2 > last) last = b.Item2;
            }
            return (first, last);
        }

        public static BandAdjustMode Evaluate(
            int listFirstRow, int listLastRow, int listFirstCol, int listLastCol,
            int formulaFirstRow, int formulaLastRow, int formulaFirstCol, int formulaLastCol)
        {
            bool sameRowBand = listFirstRow == formulaFirstRow && listLastRow == formulaLastRow;
            bool adjacentCols = listLastCol + 1 == formulaFirstCol || formulaLastCol + 1 == listFirstCol;
            // Combined only when both bands cover exactly the same rows and their columns touch
            // with no gap; overlapping columns give Separate.
            return sameRowBand && adjacentCols ? BandAdjustMode.Combined : BandAdjustMode.Separate;
        }

        public static System.ValueTuple<System.ValueTuple<int, int>, System.ValueTuple<int, int>> ExpandSeparateBands(
            int listFirstCol, int listLastCol, int formulaFirstCol, int formulaLastCol,
            System.Collections.Generic.IReadOnlyList<System.ValueTuple<int, int>> candidateBands)
        {
            var listBand = (listFirstCol, listLastCol);
            var formulaBand = (formulaFirstCol, formulaLastCol);
            // Only the outer edges are widened and the facing edges stay put, so the two bands
            // never grow into each other. If their columns overlap, neither branch runs and both
            // bands come back unchanged.
            if (formulaFirstCol > listLastCol)
            {
                listBand.Item1 = ExpandStructuralColumns(listFirstCol, listLastCol, candidateBands).Item1;
                formulaBand.Item2 = ExpandStructuralColumns(formulaFirstCol, formulaLastCol, candidateBands).Item2;
            }
            else if (listFirstCol > formulaLastCol)
            {
                formulaBand.Item1 = ExpandStructuralColumns(formulaFirstCol, formulaLastCol, candidateBands).Item1;
                listBand.Item2 = ExpandStructuralColumns(listFirstCol, listLastCol, candidateBands).Item2;
            }
            return (listBand, formulaBand);
        }
    }
}
