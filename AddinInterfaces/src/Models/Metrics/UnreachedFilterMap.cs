using System;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models.Metrics
{
    /// <summary>
    /// Maps each metric cell a filter could not reach back to the unreachable filter(s)
    /// recorded for that metric at render.
    /// </summary>
    /// <remarks>
    /// One map per opened file (held by <see cref="UnreachedFilterMaps"/>). Renders add and
    /// replace their entries — a cell keeps only the filters its <b>last</b> render could not
    /// reach.
    /// </remarks>
    public sealed class UnreachedFilterMap
    {
        /// <summary>
        /// A single lock guards both dictionaries so that _cells and _metricNames always change
        /// together; every read and write of either goes through it.
        /// </summary>
        private readonly object _gate = new object();

        /// <summary>metricKeyAndType → (normalized cell address → unreachable filter names)</summary>
        private readonly Dictionary<string, Dictionary<string, string[]>> _cells =
            new Dictionary<string, Dictionary<string, string[]>>(StringComparer.Ordinal);

        /// <summary>metricKeyAndType → display name, for the labels</summary>
        private readonly Dictionary<string, string> _metricNames = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Records — or clears — the unreachable filters for one metric cell.
        /// </summary>
        /// <param name="metricKeyAndType">The metric's "{KeyIdx}_{TypeIdx}" pair, the stable identity behind its name.</param>
        /// <param name="metricName">The metric's display name at render time.</param>
        /// <param name="cell">The metric cell's sheet-qualified address.</param>
        /// <param name="unreachedFilters">
        /// The filter names the cell's last render could not reach. No usable names clears the cell.
        /// </param>
        public void Record(string metricKeyAndType, string metricName, string cell, IEnumerable<string> unreachedFilters)
        {
            // A null or empty metric key, or a blank cell, is ignored and clears nothing either.
            if (string.IsNullOrEmpty(metricKeyAndType) || string.IsNullOrWhiteSpace(cell))
            {
                return;
            }

            // Blank names are dropped and duplicates collapsed (ordinal), so ["Region", " ",
            // "Region"] becomes ["Region"]. A null sequence becomes empty, which clears the cell.
            string[] filters = unreachedFilters?.Where(f => !string.IsNullOrWhiteSpace(f)).Distinct(StringComparer.Ordinal).ToArray()
                               ?? Array.Empty<string>();
            string address = NormalizeCell(cell);

            lock (_gate)
            {
                // The address is removed under every metric first, so a cell sits under at most
                // one metric. A cell rendered again under another metric moves rather than
                // duplicates, and an empty filter list leaves it cleared.
                RemoveAddress(address);
                if (filters.Length == 0)
                {
                    return;
                }

                if (!_cells.TryGetValue(metricKeyAndType, out Dictionary<string, string[]> perCell))
                {
                    // Addresses compare ordinal ignore-case while metric keys stay case-sensitive,
                    // so "sheet1!a1" and "Sheet1!A1" are the same cell.
                    _cells[metricKeyAndType] = perCell = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
                }

                perCell[address] = filters;
                // Overwritten on every record, so the latest render's name labels all of that
                // metric's cells.
                _metricNames[metricKeyAndType] = metricName ?? string.Empty;
            }
        }

        /// <summary>
        /// Drops the entry a cell left behind, under whichever metric holds it.
        /// </summary>
        public void Remove(string cell)
        {
            if (string.IsNullOrWhiteSpace(cell))
            {
                return;
            }

            string address = NormalizeCell(cell);
            lock (_gate)
            {
                RemoveAddress(address);
            }
        }

        private void RemoveAddress(string address)
        {
            // The keys are copied with ToList before mutating, because removing from _cells while
            // enumerating it would throw. Callers must already hold _gate.
            foreach (string key in _cells.Where(m => m.Value.ContainsKey(address)).Select(m => m.Key).ToList())
            {
                Dictionary<string, string[]> perCell = _cells[key];
                perCell.Remove(address);
                // An emptied metric is dropped together with its name. IsEmpty then means no
                // cells, Groups never yields an empty group, and the name lookup in Groups always
                // finds its key.
                if (perCell.Count == 0)
                {
                    _cells.Remove(key);
                    _metricNames.Remove(key);
                }
            }
        }

        /// <summary>Drops everything.</summary>
        public void Clear()
        {
            lock (_gate)
            {
                _cells.Clear();
                _metricNames.Clear();
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (_gate)
                {
                    return _cells.Count == 0;
                }
            }
        }

        /// <summary>
        /// The recorded entries, grouped per unreachable filter and metric, with sheets and cells
        /// nested. A cell comes back once per filter it carries, under each.
        /// </summary>
        public IReadOnlyList<UnreachedFilterGroup> Groups
        {
            get
            {
                lock (_gate)
                {
                    var groups = new List<UnreachedFilterGroup>();
                    foreach (KeyValuePair<string, Dictionary<string, string[]>> metric in _cells)
                    {
                        var byFilter = new Dictionary<string, List<string>>(StringComparer.Ordinal);
                        foreach (KeyValuePair<string, string[]> cell in metric.Value)
                        {
                            foreach (string filter in cell.Value)
                            {
                                if (!byFilter.TryGetValue(filter, out List<string> addresses))
                                {
                                    byFilter[filter] = addresses = new List<string>();
                                }

                                // A cell carrying two filters lands in two groups, once under
                                // each.
                                addresses.Add(cell.Key);
                            }
                        }

                        foreach (KeyValuePair<string, List<string>> filter in byFilter)
                        {
                            // Every key in _cells has a name, since Record sets both and
                            // RemoveAddress removes both.
                            groups.Add(new UnreachedFilterGroup(filter.Key, metric.Key, _metricNames[metric.Key], filter.Value));
                        }
                    }

                    // Filter first, metric second: the same unreachable filter under two
                    // metrics sorts together.
                    return groups.OrderBy(g => g.Filter, StringComparer.CurrentCultureIgnoreCase)
                                 .ThenBy(g => g.MetricName, StringComparer.CurrentCultureIgnoreCase)
                                 .ThenBy(g => g.MetricKeyAndType, StringComparer.Ordinal)
                                 .ToList();
                }
            }
        }

        /// <summary>
        /// The cell's identity for every key this map works with: the sheet name plus the
        /// "A1" address with absolute markers stripped. A workbook-qualified reference —
        /// "[book]Sheet!$A$1" — collapses to the same key.
        /// </summary>
        public static string NormalizeCell(string cell)
        {
            // cell must not be null; Record and Remove check for blank input before calling this.
            string reference = cell.Trim();

            // A workbook-qualified single-cell reference — the "[book]Sheet!$A$1" form.
            if (reference.StartsWith("[", StringComparison.Ordinal))
            {
                // The book part ends at the last ']' before the last '!', so
                // "[Book1.xlsx]Sheet1!$A$1" becomes "Sheet1!$A$1". Without '!', everything up to
                // the last ']' goes; without ']', nothing is cut.
                int sheetSeparator = reference.LastIndexOf('!');
                int bookClose = sheetSeparator < 0 ? reference.LastIndexOf(']') : reference.LastIndexOf(']', sheetSeparator);
                if (bookClose >= 0)
                {
                    reference = reference.Substring(bookClose + 1);
                }
            }

            SplitCell(reference, out string sheet, out string address);
            // "'My Sheet'!$B$2" gives "My Sheet!B2" and "$C$3" gives "C3". The sheet comes back
            // unquoted, and SplitCell on this result yields the same sheet and address.
            return string.IsNullOrEmpty(sheet) ? address : sheet + "!" + address;
        }

        /// <summary>
        /// Splits "Sheet!$A$1" into its sheet (unquoted) and "A1" address (absolute markers
        /// stripped); a sheet-less address comes back as an empty sheet. The split is at the
        /// last '!'.
        /// </summary>
        public static void SplitCell(string cell, out string sheet, out string address)
        {
            int separator = cell.LastIndexOf('!');
            sheet = separator < 0 ? string.Empty : cell.Substring(0, separator);
            // Only a name wrapped in quotes is unquoted, and doubled quotes collapse: "'Q1''s
            // data'" becomes "Q1's data".
            if (sheet.Length >= 2 && sheet[0] == '\'' && sheet[sheet.Length - 1] == '\'')
            {
                sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
            }

            // Every '$' goes, so the column and row markers in "$A$1", "A$1" and "$A1" all give
            // "A1".
            address = (separator < 0 ? cell : cell.Substring(separator + 1)).Replace("$", string.Empty);
        }
    }

    /// <summary>
    /// One unreachable filter's share of an <see cref="UnreachedFilterMap"/> for one metric:
    /// the cells that carried it unreachably.
    /// </summary>
    public sealed class UnreachedFilterGroup
    {
        public UnreachedFilterGroup(string filter, string metricKeyAndType, string metricName, IEnumerable<string> cells)
        {
            Filter = filter;
            MetricKeyAndType = metricKeyAndType;
            MetricName = metricName;
            // Sorting is textual, not by row, so "A10" comes before "A2".
            Cells = cells.OrderBy(c => c, StringComparer.OrdinalIgnoreCase).ToList();

            // Sheets group case-insensitively under the first spelling seen. Addresses keep the
            // Cells order because GroupBy preserves it.
            Sheets = Cells
                .Select(c =>
                {
                    UnreachedFilterMap.SplitCell(c, out string sheet, out string address);
                    return (Sheet: sheet, Address: address);
                })
                .GroupBy(c => c.Sheet, StringComparer.OrdinalIgnoreCase)
                .Select(g => new UnreachedFilterSheetUsage(g.Key, g.Select(c => c.Address).ToList()))
                .OrderBy(s => s.Sheet, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>The filter name.</summary>
        public string Filter { get; }

        /// <summary>The metric's stable "{KeyIdx}_{TypeIdx}" identity.</summary>
        public string MetricKeyAndType { get; }

        /// <summary>The metric's display name.</summary>
        public string MetricName { get; }

        /// <summary>Every cell stranded on this filter, as sheet-qualified addresses.</summary>
        public IReadOnlyList<string> Cells { get; }

        /// <summary>How many cells this filter strands.</summary>
        public int CellCount => Cells.Count;

        /// <summary>The sheets this filter strands cells in.</summary>
        public IReadOnlyList<UnreachedFilterSheetUsage> Sheets { get; }

        /// <summary>The sheets' labels, comma-joined.</summary>
        public string UsedIn => string.Join(", ", Sheets.Select(s => s.Label));
    }

    /// <summary>
    /// One sheet's share of an <see cref="UnreachedFilterGroup"/>.
    /// </summary>
    public sealed class UnreachedFilterSheetUsage
    {
        public UnreachedFilterSheetUsage(string sheet, IReadOnlyList<string> addresses)
        {
            Sheet = sheet;
            Addresses = addresses;
        }

        /// <summary>The sheet, unquoted.</summary>
        public string Sheet { get; }

        /// <summary>The affected cells on this sheet, as clean A1 addresses.</summary>
        public IReadOnlyList<string> Addresses { get; }

        /// <summary>
        /// Drives Label: three addresses on "Sheet1" read "Sheet1 · 3 cells", and exactly one reads
        /// "1 cell".
        /// </summary>
        public int Count => Addresses.Count;

        /// <summary>Sheet plus cell count.</summary>
        public string Label => $"{Sheet} · {Count} {(Count == 1 ? "cell" : "cells")}";
    }

    /// <summary>
    /// One <see cref="UnreachedFilterMap"/> per opened file.
    /// </summary>
    public sealed class UnreachedFilterMaps
    {
        /// <summary>
        /// File keys compare case-insensitively.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, UnreachedFilterMap> _maps =
            new System.Collections.Concurrent.ConcurrentDictionary<string, UnreachedFilterMap>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A null file shares the map stored under the empty key.
        /// </summary>
        public UnreachedFilterMap For(string file)
            => _maps.GetOrAdd(file ?? string.Empty, _ => new UnreachedFilterMap());

        /// <summary>
        /// Clear keeps the same map instance, so references already returned by For stay attached.
        /// A null file does nothing.
        /// </summary>
        public void Clear(string file)
        {
            if (file != null && _maps.TryGetValue(file, out UnreachedFilterMap map))
            {
                map.Clear();
            }
        }

        /// <summary>
        /// After Remove, a map obtained earlier is detached, and the next For creates a fresh one.
        /// </summary>
        public void Remove(string file)
        {
            if (file != null)
            {
                _maps.TryRemove(file, out _);
            }
        }
    }
}
