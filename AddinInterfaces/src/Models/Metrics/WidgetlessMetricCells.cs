using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models.Metrics
{
    /// <summary>
    /// Metric cells confirmed to carry no Talvezo metric widget, per file, keyed by
    /// normalized cell address.
    /// </summary>
    public sealed class WidgetlessMetricCells
    {
        /// <summary>
        /// The inner dictionaries act as sets, and the byte value is unused. File and cell keys
        /// both compare case-insensitively.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _cells =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, byte>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Files marked as seeded.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _seeded = new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Records a widgetless cell, keyed (file, normalized cell address).</summary>
        public void Record(string file, string cell)
        {
            if (string.IsNullOrWhiteSpace(cell))
            {
                return;
            }

            // Cells are normalized the same way as in UnreachedFilterMap, so both agree on keys. A
            // repeated cell is a no-op.
            _cells.GetOrAdd(file ?? string.Empty, _ => new ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase))
                  .TryAdd(UnreachedFilterMap.NormalizeCell(cell), 0);
        }

        /// <summary>
        /// Un-records a cell.
        /// </summary>
        public void Forget(string file, string cell)
        {
            if (!string.IsNullOrWhiteSpace(cell) && _cells.TryGetValue(file ?? string.Empty, out ConcurrentDictionary<string, byte> cells))
            {
                cells.TryRemove(UnreachedFilterMap.NormalizeCell(cell), out _);
            }
        }

        /// <summary>The cell addresses recorded for the file.</summary>
        public IReadOnlyList<string> For(string file)
            => _cells.TryGetValue(file ?? string.Empty, out ConcurrentDictionary<string, byte> cells)
                ? cells.Keys.ToList()
                : Array.Empty<string>();

        /// <summary>
        /// Re-keys the recorded cells and the seed mark from a previous file key to a new one.
        /// </summary>
        public void Move(string previousFile, string file)
        {
            // The seed mark moves only if the previous file had one.
            if (_seeded.TryRemove(previousFile ?? string.Empty, out _))
            {
                MarkSeeded(file);
            }

            if (!_cells.TryRemove(previousFile ?? string.Empty, out ConcurrentDictionary<string, byte> cells))
            {
                return;
            }

            // Cells are added to any already recorded under the new file rather than replacing
            // them.
            foreach (string cell in cells.Keys)
            {
                Record(file, cell);
            }
        }

        /// <summary>True once the file has been marked seeded.</summary>
        public bool IsSeeded(string file) => _seeded.ContainsKey(file ?? string.Empty);

        /// <summary>
        /// Marking again is a no-op.
        /// </summary>
        public void MarkSeeded(string file) => _seeded.TryAdd(file ?? string.Empty, 0);

        /// <summary>
        /// Drops both the cells and the seed mark. A null file does nothing.
        /// </summary>
        public void Remove(string file)
        {
            if (file != null)
            {
                _cells.TryRemove(file, out _);
                _seeded.TryRemove(file, out _);
            }
        }
    }
}
