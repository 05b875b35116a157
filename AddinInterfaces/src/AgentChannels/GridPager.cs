using System;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// One bounded slice of a grid.
    /// <see cref="Cursor"/> is the start row actually served (clamped into range);
    /// <see cref="NextCursor"/> is the row to resume at, null on the final page.
    /// </summary>
    public sealed class GridPage
    {
        /// <summary>The start row actually served (cursor clamped into range).</summary>
        public int Cursor { get; set; }
        /// <summary>Number of rows actually returned (&lt;= requested page rows).</summary>
        public int ReturnedRows { get; set; }
        /// <summary>The row to resume at, or null on the final page.</summary>
        public int? NextCursor { get; set; }
        /// <summary>True when the slice starts after row 0 or stops before the last row.</summary>
        public bool Truncated { get; set; }
        /// <summary>The <see cref="Cursor"/>-sliced value rows.</summary>
        public object[][] Values { get; set; }
        /// <summary>The <see cref="Cursor"/>-sliced formula rows.</summary>
        public object[][] Formulas { get; set; }
    }

    /// <summary>Bounds-checked cursor pager over read-path grids (pure, unit-testable).</summary>
    public static class GridPager
    {
        /// <summary>Default cell budget when the caller supplies no/invalid maxCells.</summary>
        public const int DefaultReadMaxCells = 1000;

        /// <summary>Hard ceiling on the caller-supplied cell budget per page.</summary>
        public const int MaxReadMaxCells = 10000;

        /// <summary>Hard ceiling on total cells materialised for a single read.</summary>
        public const long MaxReadableCells = 500000L;

        /// <summary>
        /// Cursor-paged slice over row-major grids (cells budget is logical grid cells).
        /// pageRows = max(1, maxCells / totalColumns), with maxCells clamped to
        /// <see cref="MaxReadMaxCells"/>; an out-of-range cursor clamps to the end.
        /// </summary>
        public static GridPage Slice(object[][] values, object[][] formulas, int totalColumns, string rawCursor, string rawMaxCells)
        {
            var v = values ?? Array.Empty<object[]>();
            var f = formulas ?? Array.Empty<object[]>();
            var totalRows = v.Length;
            // A column count below 1 is treated as 1 to avoid dividing by zero when computing the
            // page height.
            var colCount = totalColumns < 1 ? 1 : totalColumns;

            var maxCells = ParseNonNegInt(rawMaxCells, DefaultReadMaxCells);
            if (maxCells <= 0)
            {
                maxCells = DefaultReadMaxCells;
            }

            if (maxCells > MaxReadMaxCells)
            {
                maxCells = MaxReadMaxCells;
            }

            // Example: maxCells 1000 with 30 columns gives 33 rows per page; 5000 columns gives 0,
            // which is raised to 1, so one wide row may go over the cell budget.
            var pageRows = maxCells / colCount;
            if (pageRows < 1)
            {
                pageRows = 1;
            }

            var start = ParseNonNegInt(rawCursor, 0);
            // A cursor past the end is clamped to totalRows, which gives an empty final page with
            // NextCursor null.
            if (start > totalRows)
            {
                start = totalRows;
            }

            // The addition cannot overflow, because start is at most the row count and pageRows is
            // at most 10000.
            var end = start + pageRows;
            if (end > totalRows)
            {
                end = totalRows;
            }

            return new GridPage
            {
                // Echo the clamped start so out-of-range round-trips stably.
                Cursor = start,
                ReturnedRows = end - start,
                NextCursor = end < totalRows ? (int?)end : null,
                Truncated = start > 0 || end < totalRows,
                Values = SliceRows(v, start, end),
                Formulas = SliceRows(f, start, end)
            };
        }

        /// <summary>
        /// The bounds are clamped again because the formulas grid may have fewer rows than the
        /// values grid; the rows are shared with the source, not copied.
        /// </summary>
        private static object[][] SliceRows(object[][] grid, int start, int end)
        {
            if (start < 0)
            {
                start = 0;
            }

            if (end > grid.Length)
            {
                end = grid.Length;
            }

            if (start >= end)
            {
                return Array.Empty<object[]>();
            }

            var outRows = new object[end - start][];
            for (var i = start; i < end; i++)
            {
                outRows[i - start] = grid[i];
            }

            return outRows;
        }

        private static int ParseNonNegInt(string raw, int fallback)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return fallback;
            }

            // Negative numbers and numbers too large to parse fall back to the default instead of
            // being clamped.
            return int.TryParse(raw, out var n) && n >= 0 ? n : fallback;
        }
    }
}
