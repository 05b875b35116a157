using System;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Draw;

/// <summary>
/// Pure (COM-free) helpers for dynamic-range zero suppression: anchoring, row filtering,
/// publish gates, band geometry and batched delete planning.
/// </summary>
public static class DynamicRangeZeroSuppression
{
    private const int FormatRowsCap = 20;

    /// <summary>
    /// Widest address one batched Range.Delete may carry; stays under Excel's 255-character limit.
    /// </summary>
    public const int DeleteBatchMaxAddressLength = 250;

    /// <summary>
    /// True when every named row is suppressed, or when, at the anchor floor, the only
    /// suppressed row is the first data row.
    /// </summary>
    public static bool ShouldTreatAsEmptyData(
        bool anchorEnabled,
        int anchorMinRows,
        int namedRowsCount,
        int dataRowsCount,
        int suppressRowsCount,
        bool suppressContainsFirstRow)
    {
        // Every named row is suppressed, so nothing visible remains regardless of the anchor
        // settings.
        if (suppressRowsCount == namedRowsCount)
            return true;

        // At the anchor floor with at most one data row, a suppressed first row leaves only buffer
        // rows.
        return anchorEnabled
               && namedRowsCount == anchorMinRows
               && dataRowsCount <= 1
               && suppressRowsCount == 1
               && suppressContainsFirstRow;
    }

    /// <summary>
    /// True when, at the anchor floor, the single suppressed row is only the range's last row.
    /// </summary>
    public static bool IsBufferOnlySuppress(
        bool anchorEnabled,
        int anchorMinRows,
        int namedRowsCount,
        int dataRowsCount,
        int suppressRowsCount,
        bool suppressContainsLastRowOnly)
    {
        // The mirror case of ShouldTreatAsEmptyData: the lone suppressed row is the trailing
        // buffer, not data.
        return anchorEnabled
               && namedRowsCount == anchorMinRows
               && dataRowsCount <= 1
               && suppressRowsCount == 1
               && suppressContainsLastRowOnly;
    }

    /// <summary>
    /// When exactly one row of the extent is not suppressed, plans that survivor together with
    /// the adjacent row to keep as anchor (the next row, or the previous one when the survivor
    /// is the last row of the extent).
    /// </summary>
    public static bool TryPlanAnchorKeep(
        int extentFirstRow,
        int extentLastRow,
        ICollection<int> suppressRows,
        out AnchorKeep plan)
    {
        plan = default;
        // A single-row extent has no adjacent row to keep, so no plan is possible.
        if (suppressRows == null || suppressRows.Count == 0 || extentLastRow <= extentFirstRow)
            return false;

        var survivors = new List<int>();
        // Scanning stops at two survivors because any count other than one already fails the plan.
        for (var r = extentFirstRow; r <= extentLastRow && survivors.Count < 2; r++)
        {
            if (!suppressRows.Contains(r))
                survivors.Add(r);
        }

        if (survivors.Count != 1)
            return false;

        var survivorRow = survivors[0];
        // Keep the row below the survivor, or the row above when the survivor is last: extent 3..6
        // with survivor 6 keeps 5.
        var keepRow = survivorRow < extentLastRow ? survivorRow + 1 : survivorRow - 1;
        plan = new AnchorKeep(keepRow, survivorRow);
        return true;
    }

    /// <summary>
    /// "1,3,7 (+3 more)" — the sorted rows, capped at the first 20.
    /// </summary>
    public static string FormatRows(IReadOnlyCollection<int> rows)
    {
        if (rows == null || rows.Count == 0)
            return string.Empty;

        // Sorting happens before the cap, so the first 20 shown are the smallest rows rather than
        // the first 20 given.
        var joined = string.Join(",", rows.OrderBy(r => r).Take(FormatRowsCap));
        if (rows.Count > FormatRowsCap)
            return $"{joined} (+{rows.Count - FormatRowsCap} more)";

        return joined;
    }

    /// <summary>
    /// With the anchor kept, counts only the drawn rows inside the current extent; otherwise
    /// returns the flag-off count unchanged.
    /// </summary>
    public static int DataRowsCountForGates(
        bool keepsAnchor,
        IReadOnlyCollection<int> drawnRows,
        int extentFirstRow,
        int extentLastRow,
        int flagOffDataRowsCount)
    {
        if (!keepsAnchor)
            return flagOffDataRowsCount;

        // Drawn rows outside the current extent belong to an earlier layout and are not counted.
        var (inExtent, _) = FilterToCurrentExtent(drawnRows, extentFirstRow, extentLastRow);
        return inExtent.Count;
    }

    /// <summary>
    /// Splits the absolute rows into those inside the current extent and those outside it.
    /// Both sets are empty when no rows are given.
    /// </summary>
    public static (HashSet<int> keptRows, HashSet<int> outOfScopeRows) FilterToCurrentExtent(
        IReadOnlyCollection<int> absoluteRows,
        int currentFirstRow,
        int currentLastRow)
    {
        var keep = new HashSet<int>();
        var outOfScope = new HashSet<int>();
        if (absoluteRows == null)
            return (keep, outOfScope);

        foreach (var row in absoluteRows)
        {
            // Both bounds are inclusive.
            if (row >= currentFirstRow && row <= currentLastRow)
                keep.Add(row);
            else
                outOfScope.Add(row);
        }

        return (keep, outOfScope);
    }

    /// <summary>
    /// Row span covering the list body and, when valid, the formula name rows.
    /// Null when the list span is not resolvable.
    /// </summary>
    public static (int FirstRow, int LastRow)? BandRowSpan(
        int? listFirstRow,
        int? listLastRow,
        int? formulaFirstRow,
        int? formulaLastRow)
    {
        if (!listFirstRow.HasValue || !listLastRow.HasValue
            || listFirstRow.Value > listLastRow.Value)
            return null;

        var first = listFirstRow.Value;
        var last = listLastRow.Value;
        // An inverted or partial formula span is ignored, and the list span alone is used.
        if (formulaFirstRow.HasValue && formulaLastRow.HasValue
            && formulaFirstRow.Value <= formulaLastRow.Value)
        {
            first = Math.Min(first, formulaFirstRow.Value);
            last = Math.Max(last, formulaLastRow.Value);
        }

        return (first, last);
    }

    /// <summary>
    /// Worksheet column number → letters (A..XFD).
    /// </summary>
    public static string ColumnLetter(int column)
    {
        if (column < 1)
            throw new ArgumentOutOfRangeException(nameof(column), column, "Excel columns start at 1");

        var letters = string.Empty;
        // Bijective base 26 with no zero digit: 28 gives rem 1 -> "B", then (28-1)/26 = 1 gives
        // "A", so "AB".
        for (; column > 0; column = (column - 1) / 26)
        {
            var rem = (column - 1) % 26;
            letters = ((char)('A' + rem)).ToString() + letters;
        }

        return letters;
    }

    /// <summary>
    /// List-only bands can always be batched; otherwise the list and formula bands must sit
    /// on the same sheet.
    /// </summary>
    public static bool CanBatchBands(bool listOnly, string listSheetName, string formulaSheetName)
    {
        if (listOnly)
            return true;

        // A cross-sheet union cannot be deleted in one batch.
        return !string.IsNullOrWhiteSpace(listSheetName)
               && !string.IsNullOrWhiteSpace(formulaSheetName)
               && string.Equals(listSheetName, formulaSheetName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Column span of an A1-style range address without its row part — "$A$3:$A$7" →
    /// "$A:$A". Null for empty or cross-sheet addresses, or when a part carries no letters.
    /// </summary>
    public static string TryGetColumnSpan(string address)
    {
        // Sheet-qualified addresses are refused so that batches never span sheets.
        if (string.IsNullOrWhiteSpace(address) || address.IndexOf('!') >= 0)
            return null;

        var span = new System.Text.StringBuilder();
        foreach (var part in address.Split(':'))
        {
            // Digits and '$' are dropped from each part, so "$A$3:$B$7" yields "$A:$B".
            var letters = new string(part.Where(char.IsLetter).ToArray());
            if (letters.Length == 0)
                return null;

            if (span.Length > 0)
                span.Append(':');

            span.Append('$').Append(letters);
        }

        return span.ToString();
    }

    /// <summary>
    /// The leading row of an A1-style range address: "$A$3:$A$7" → 3. False for empty or
    /// cross-sheet addresses and when the first part carries no row.
    /// </summary>
    public static bool TryGetLeadingRow(string address, out int row)
    {
        row = 0;
        if (string.IsNullOrWhiteSpace(address) || address.IndexOf('!') >= 0)
            return false;

        var first = address.Split(':')[0];
        // The digits after the first '$' that follows the column: "$A$3" -> "3". A relative part
        // such as "A3" has no second '$' and yields nothing.
        var afterDollar = new string(first.SkipWhile(c => c != '$').Skip(1)
            .SkipWhile(c => !char.IsDigit(c)).ToArray());
        if (afterDollar.Length == 0 || !afterDollar.All(char.IsDigit))
            return false;

        // Row 0 is rejected because Excel rows start at 1.
        return int.TryParse(afterDollar, out row) && row > 0;
    }

    /// <summary>
    /// Groups the addresses (by input index) into delete batches: rows descending, one column
    /// span per batch, and a comma-joined length within <paramref name="maxAddressLength"/>.
    /// Empty when any address cannot be parsed.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<int>> PlanBatchedDeletes(
        IReadOnlyList<string> addresses,
        int maxAddressLength = DeleteBatchMaxAddressLength)
    {
        var empty = new List<IReadOnlyList<int>>();
        if (addresses == null || addresses.Count == 0)
            return empty;

        // (leadingRow, inputIndex, columnSpan, addressLength)
        var rows = new List<(int Row, int InputIndex, string Column, int Length)>(addresses.Count);
        for (var i = 0; i < addresses.Count; i++)
        {
            var column = TryGetColumnSpan(addresses[i]);
            // One unparseable address voids the whole plan, so the caller never deletes a partial
            // set.
            if (column == null || !TryGetLeadingRow(addresses[i], out var leadingRow))
                return empty;

            rows.Add((leadingRow, i, column, addresses[i].Length));
        }

        // Row descending.
        rows.Sort((a, b) => b.Row.CompareTo(a.Row));

        var buckets = new List<IReadOnlyList<int>>();
        var bucket = new List<int>();
        string bucketColumn = null;
        var bucketLength = 0;
        foreach (var n in rows)
        {
            // The + 1 counts the joining comma: bucket 40 + address 9 gives 50.
            var projected = bucket.Count == 0 ? n.Length : bucketLength + 1 + n.Length;
            // A change of column span closes the bucket even when the address would fit in length.
            if (bucket.Count > 0
                && (projected > maxAddressLength || n.Column != bucketColumn))
            {
                buckets.Add(bucket);
                bucket = new List<int>();
                bucketLength = 0;
            }

            // Recomputed after a possible flush, since the projected value assumed the old bucket.
            bucketLength = bucket.Count == 0 ? n.Length : bucketLength + 1 + n.Length;
            bucket.Add(n.InputIndex);
            bucketColumn = n.Column;
        }

        if (bucket.Count > 0)
            buckets.Add(bucket);

        return buckets;
    }

    public readonly struct AnchorKeep
    {
        public AnchorKeep(int anchorRow, int survivorRow)
        {
            AnchorRow = anchorRow;
            SurvivorRow = survivorRow;
        }

        public int AnchorRow { get; }

        public int SurvivorRow { get; }

        /// <summary>
        /// True when the kept anchor sits above the survivor, meaning the survivor was the last row
        /// of the extent.
        /// </summary>
        public bool Inverted => AnchorRow < SurvivorRow;
    }
}
