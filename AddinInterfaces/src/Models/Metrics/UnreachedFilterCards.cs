using System;
using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.Models.Errors;

namespace AddinInterfaces.Models.Metrics
{
    /// <summary>
    /// Warning card for a metric filter that never reaches any dashboard widget.
    ///
    /// One card per (`file`, `metrics_key`, `metric_type`, `filter`) group on `UnreachedFilterMap`.
    /// </summary>
    public sealed class UnreachedFilterDataError : DataError
    {
        /// <summary>
        /// The location key combines metric key/type and filter, so each group maps to one distinct
        /// card.
        /// </summary>
        public UnreachedFilterDataError(
            string file,
            UnreachedFilterGroup group)
            : base(
                type: DataErrorType.metricUnreachedFilters,
                file: file,
                id: $"{group.MetricKeyAndType}|{group.Filter}")
        {
            Severity = DataErrorSeverity.warning;
            Subject = group.MetricName;
            Filter = group.Filter;
            MetricKeyAndType = group.MetricKeyAndType;
            Cells = group.Cells;
            UsedIn = group.UsedIn;
        }

        /// <summary>The unsatisfiable filter expression, e.g. `Dept = 'Sales' AND Dept = 'Operations'`.</summary>
        public string Filter { get; }

        /// <summary>Combined metrics key and metric type of the group.</summary>
        public string MetricKeyAndType { get; }

        /// <summary>Cell addresses referencing the unreachable filter.</summary>
        public IReadOnlyList<string> Cells { get; }

        /// <summary>
        /// Throws if Cells is null.
        /// </summary>
        public int CellCount => Cells.Count;

        /// <summary>Label describing where the filter is used.</summary>
        public string UsedIn { get; }
    }

    /// <summary>
    /// Factory and lifecycle helpers for the unreached-filter cards.
    /// </summary>
    public static class UnreachedFilterCards
    {
        /// <summary>
        /// Build one card per (metrics_key, metric_type, filter) group on the map, each carrying
        /// the resolver looked up by name through <paramref name="resolverByName"/>.
        /// </summary>
        public static List<UnreachedFilterDataError> Build(
            string file,
            UnreachedFilterMap map,
            Func<string, IDataErrorResolver> resolverByName)
        {
            // Looked up once and shared by every card; null when no lookup is given or it finds
            // nothing.
            var resolver = resolverByName?.Invoke("MetricUnreachedFilters");
            return map.Groups
                .Select(group => new UnreachedFilterDataError(file, group)
                {
                    Resolver = resolver,
                }).ToList();
        }

        /// <summary>
        /// Sync the in-memory map into the error repository: clears the prior card batch then
        /// re-adds the new batch built from the map.
        /// </summary>
        public static void Sync(ControlObjects ctrl, string file, UnreachedFilterMap map)
        {
            if (ctrl?.DataErrorsAPI == null || file == null || map == null)
            {
                return;
            }

            // Clears before adding so cards for filters no longer unreached disappear; reversing
            // the order would wipe the new batch.
            ctrl.DataErrorsAPI.ClearAllForType(file, DataErrorType.metricUnreachedFilters);
            var cards = Build(file, map, ctrl.DataErrorsTester != null
                ? (Func<string, IDataErrorResolver>)ctrl.DataErrorsTester.GetByName
                : null);
            foreach (var card in cards)
            {
                ctrl.DataErrorsAPI.Add(card);
            }
        }

        /// <summary>
        /// Clear the per-file map and every unreached-filter card of the workbook.
        /// </summary>
        public static void Reset(ControlObjects ctrl, string file)
        {
            if (ctrl == null || file == null)
            {
                return;
            }
            // Clears both the map and the cards so they stay in step.
            ctrl.UnreachedFilters?.Clear(file);
            ctrl.DataErrorsAPI?.ClearAllForType(file, DataErrorType.metricUnreachedFilters);
        }
    }

    /// <summary>
    /// Flat row of the unreached-filter dialog: one filter group on one sheet.
    /// </summary>
    public sealed class UnreachedFilterDialogRow
    {
        public UnreachedFilterDialogRow(
            UnreachedFilterGroup group,
            UnreachedFilterSheetUsage usage)
        {
            Filter = group.Filter;
            Metric = group.MetricName;
            MetricKeyAndType = group.MetricKeyAndType;
            Sheet = usage.Sheet;
            Addresses = usage.Addresses;
            UsedIn = usage.Label;
        }

        /// <summary>The unsatisfiable filter expression, e.g. `Dept = 'Sales' AND Dept = 'Operations'`.</summary>
        public string Filter { get; }

        /// <summary>Metric display name, e.g. `Revenue`.</summary>
        public string Metric { get; }

        /// <summary>Combined metrics key and metric type of the group.</summary>
        public string MetricKeyAndType { get; }

        /// <summary>Sheet name the finding applies to.</summary>
        public string Sheet { get; }

        /// <summary>Cell addresses referencing the unreachable filter on this sheet.</summary>
        public IReadOnlyList<string> Addresses { get; }

        /// <summary>Label of the sheet usage.</summary>
        public string UsedIn { get; }
    }

    /// <summary>
    /// Builds the dialog's flat rows from an `UnreachedFilterMap`. One row per
    /// (group × sheet).
    /// </summary>
    public static class UnreachedFilterDialogRows
    {
        public static List<UnreachedFilterDialogRow> Build(UnreachedFilterMap map)
        {
            // Groups with no sheets produce no rows, so a group can have a card yet no dialog row.
            return map.Groups
                .SelectMany(group => group.Sheets.Select(usage => new UnreachedFilterDialogRow(group, usage)))
                .ToList();
        }
    }
}
