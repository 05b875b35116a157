using System;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models.Errors
{
    /// <summary>
    /// A metric error that has a named row in the formula-results "Errors" column.
    /// </summary>
    public sealed class MetricErrorInfo
    {
        public MetricErrorInfo(string code, string resolverName, string header, string description)
        {
            Code = code;
            ResolverName = resolverName;
            Header = header;
            Description = description;
        }

        /// <summary>Stable machine code (server error code) that identifies the row.</summary>
        public string Code { get; }

        /// <summary>Name of the resolver that renders <see cref="Header"/>/<see cref="Description"/>.</summary>
        public string ResolverName { get; }

        public string Header { get; }

        public string Description { get; }
    }

    /// <summary>
    /// The catalog of named metric errors. Each entry pairs a code with its Header and Description.
    /// </summary>
    public static class MetricErrorCatalog
    {
        /// <summary>The metric ran but one of its dimensions can't be resolved.</summary>
        public const string InvalidDimensionCode = "INVALID_DIMENSION";

        /// <summary>The metric failed for a reason that couldn't be classified.</summary>
        public const string InternalErrorCode = "INTERNAL_ERROR";

        /// <summary>The formula still contains the 'Choose from Excel' placeholder.</summary>
        public const string PlaceholderNotReplacedCode = "PLACEHOLDER_NOT_REPLACED";

        /// <summary>The referenced id exists but is not a metric (e.g. a widget id passed to DR.METRIC).</summary>
        public const string NotAMetricCode = "NOT_A_METRIC";

        /// <summary>The <c>[DATE]</c> value isn't a valid date.</summary>
        public const string InvalidDateCode = "INVALID_DATE";

        /// <summary>More than one date was supplied (DR.INCLUDE fan-out, or several cells).</summary>
        public const string MultipleDatesCode = "MULTIPLE_DATES";

        /// <summary>The server rejected how the date parameters were combined (e.g. DR.RANGE alongside another [DATE] parameter).</summary>
        public const string InvalidParamsCode = "INVALID_PARAMS";

        /// <summary>The time window the metric is evaluated in (MTD/QTD/YTD, RM…) can't accept a DR.RANGE.</summary>
        public const string RangeNotSupportedInWindowCode = "RANGE_NOT_SUPPORTED_IN_WINDOW";

        /// <summary>The metric couldn't be calculated for a cell, for example because it divides by zero.</summary>
        public const string DivideByZeroCode = "DIVIDE_BY_ZERO";

        /// <summary>
        /// The {0} slot takes either an empty string or " (name)" from
        /// RangeNotSupportedInWindowText, so the sentence reads correctly without a window name.
        /// </summary>
        private const string RangeNotSupportedInWindowFormat =
            "This time window{0} doesn't support DR.RANGE. Remove DR.RANGE from the formula, or use DR.METRIC for a date range.";

        /// <summary>
        /// The code a failed row is listed under: <c>DIVIDE_BY_ZERO</c> stays named, every other code
        /// falls back to <c>CELL_NOT_CALCULATED</c>.
        /// </summary>
        public static string RowEntryCode(string rowCode)
        {
            // Null or blank input trims to null and so lists under CELL_NOT_CALCULATED.
            // Surrounding spaces and case are ignored, so " divide_by_zero " stays DIVIDE_BY_ZERO.
            return string.Equals(rowCode?.Trim(), DivideByZeroCode, StringComparison.OrdinalIgnoreCase)
                ? DivideByZeroCode
                : CellNotCalculatedCode;
        }

        /// <summary>
        /// True for the two codes a failed row can be listed under.
        /// </summary>
        public static bool IsRowEntryCode(string code)
        {
            // Unlike RowEntryCode, the code is not trimmed here, so a code with padding spaces
            // returns false.
            return string.Equals(code, DivideByZeroCode, StringComparison.OrdinalIgnoreCase)
                || string.Equals(code, CellNotCalculatedCode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The metric couldn't be calculated for a cell.
        /// </summary>
        public const string CellNotCalculatedCode = "CELL_NOT_CALCULATED";
        private const string DefinitionBrokenHeader = "Metric definition broken";
        private const string CannotBeCalculatedHeader = "Metric can't be calculated";
        private const string UnsupportedWindowDescription = "This metric doesn't support the selected time window (e.g. MTD, QTD, rolling months). Choose a different window in the formula.";

        /// <summary>
        /// The user-facing text for a DR.RANGE in a time window that doesn't support it.
        /// </summary>
        public static string RangeNotSupportedInWindowText(string windowName)
        {
            // With no window name the sentence reads "This time window doesn't support…"; with
            // "Year to date" it reads "This time window (Year to date) doesn't support…".
            var named = string.IsNullOrWhiteSpace(windowName) ? string.Empty : " (" + windowName + ")";
            return string.Format(RangeNotSupportedInWindowFormat, named);
        }

        /// <summary>
        /// Display names for the table-metric time windows.
        /// </summary>
        public static string WindowDisplayName(string aggType)
        {
            // Matching ignores case and surrounding spaces, so " ytd" gives "Year to date". Null
            // or any unlisted code returns null, which RangeNotSupportedInWindowText turns into
            // the unnamed wording.
            switch (aggType?.Trim().ToUpperInvariant())
            {
                case "MTD": return "Month to date";
                case "QTD": return "Quarter to date";
                case "YTD": return "Year to date";
                case "MTG": return "Month to go";
                case "QTG": return "Quarter to go";
                case "YTG": return "Year to go";
                case "RM": return "Rolling months";
                default: return null;
            }
        }

        /// <summary>
        /// True when <paramref name="code"/> is a code the catalog understands, so its named row is shown
        /// instead of the transport code.
        /// </summary>
        public static bool IsListed(string code)
        {
            // The lookup ignores case, because ByCode is built with OrdinalIgnoreCase.
            return code != null && ByCode.ContainsKey(code);
        }

        /// <summary>
        /// The codes whose server sentence is kept, because it names the value or the conflict.
        /// </summary>
        public static bool KeepsServerMessage(string code)
        {
            // Only INVALID_PARAMS keeps the server's sentence; every other code shows the catalog
            // description.
            return string.Equals(code, InvalidParamsCode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The entry for a code, or the <c>INTERNAL_ERROR</c> entry for a code the catalog does not list
        /// — an unrecognised code still opens a row, just with the generic wording.
        /// </summary>
        public static MetricErrorInfo Get(string code)
        {
            // Never returns null. Null or unknown codes get the INTERNAL_ERROR entry, which must
            // stay in All or the indexer throws.
            return code != null && ByCode.TryGetValue(code, out var info)
                ? info
                : ByCode[InternalErrorCode];
        }

        /// <summary>The entry whose <see cref="MetricErrorInfo.ResolverName"/> is given, or <c>null</c>.</summary>
        public static MetricErrorInfo ForResolver(string resolverName)
        {
            // Several entries share a resolver name, for example the three window-definition codes
            // and the two unsupported-window codes; the first match in All wins, so their order
            // matters here.
            return All.FirstOrDefault(i => string.Equals(i.ResolverName, resolverName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Every named metric error.
        /// </summary>
        public static IReadOnlyList<MetricErrorInfo> All { get; } = new[]
        {
            new MetricErrorInfo("METRIC_NOT_FOUND", "MetricDeleted", "Metric deleted", "This metric was deleted and is no longer available. Remove the formula or replace it with another metric."),
            new MetricErrorInfo("ACCESS_DENIED", "MetricAccessDenied", "No access to metric", "You don't have permission to view this metric. Contact your admin to request access."),
            new MetricErrorInfo("UNSUPPORTED_GRAIN", "MetricUnsupportedWindow", "Unsupported time window", UnsupportedWindowDescription),
            // Same failure as UNSUPPORTED_GRAIN (the metric can't be evaluated in the window it was
            // asked for), reported with a different code.
            new MetricErrorInfo("UNSUPPORTED_WINDOW", "MetricUnsupportedWindow", "Unsupported time window", UnsupportedWindowDescription),
            new MetricErrorInfo(InvalidDimensionCode, "MetricInvalidDimension", "Invalid dimension filter", "One or more filters on this formula don't apply to this metric's data. Check the dimension filters and update or remove the ones that don't match."),
            new MetricErrorInfo("SEMANTIC_LAYER_NOT_ENABLED", "MetricsNotEnabled", "Metrics not enabled", "Metrics aren't turned on for your organization. Contact your admin to enable this feature."),
            new MetricErrorInfo("UNRESOLVED_OPERAND", "MetricOperandUnresolved", DefinitionBrokenHeader, "A metric this one is calculated from was renamed or deleted. Fix the metric's definition in the catalog."),
            new MetricErrorInfo("UNKNOWN_SCENARIO_PIN", "MetricUnknownScenario", "Unknown scenario", "The scenario in this formula doesn't exist. Choose a scenario from the list in the formula builder."),
            new MetricErrorInfo("INVALID_WINDOW", "MetricWindowDefinitionInvalid", DefinitionBrokenHeader, "This metric's time window definition is invalid. Fix the metric's definition in the catalog."),
            new MetricErrorInfo("WINDOW_UNIT_MISMATCH", "MetricWindowDefinitionInvalid", DefinitionBrokenHeader, "This metric's time window definition is invalid. Fix the metric's definition in the catalog."),
            new MetricErrorInfo("INVALID_WINDOW_LENGTH", "MetricWindowDefinitionInvalid", DefinitionBrokenHeader, "This metric's time window definition is invalid. Fix the metric's definition in the catalog."),
            new MetricErrorInfo("SCENARIO_CALCULATIONS_DISABLED", "MetricScenariosNotEnabled", "Scenarios not enabled", "Scenario calculations aren't turned on for your organization. Contact your admin to enable this feature."),
            new MetricErrorInfo(InternalErrorCode, "MetricRefreshFailed", "Metric failed to refresh", "Something went wrong loading this metric. Try refreshing again; if the problem continues, contact support."),
            new MetricErrorInfo(NotAMetricCode, "MetricNotAMetric", "Not a metric", "The first argument of this formula isn't a metric. Choose a metric from the formula builder, or use DR.GET if you meant a function."),
            new MetricErrorInfo(PlaceholderNotReplacedCode, "PlaceholderNotReplaced", "Placeholder not replaced", "This formula still contains the 'Choose from Excel' placeholder. Replace it with the cell that holds your value (for example B$5)."),
            new MetricErrorInfo(InvalidDateCode, "MetricInvalidDate", "Invalid date", "This formula's [DATE] value isn't a valid date. Use a cell that holds a date, or, with DR.METRIC, a DR.RANGE of two dates (earlier first, up to 120 months long)."),
            new MetricErrorInfo(MultipleDatesCode, "MetricMultipleDates", "More than one date", "This formula's [DATE] value has more than one date (e.g. DR.INCLUDE or several cells). Use one date, or, with DR.METRIC, a DR.RANGE for a period."),
            new MetricErrorInfo(InvalidParamsCode, "MetricInvalidParams", "Invalid formula values", "One or more values in this formula can't be used with this metric (e.g. a DR.RANGE together with another date condition). Check the [DATE] value and the formula's other values."),
            new MetricErrorInfo(RangeNotSupportedInWindowCode, "MetricRangeNotSupportedInWindow", "Date range not supported", RangeNotSupportedInWindowText(null)),
            new MetricErrorInfo(DivideByZeroCode, "MetricCannotBeCalculated", CannotBeCalculatedHeader, "This metric couldn't be calculated for this cell, for example because it divides by zero. Check the metric's formula and the values it uses for this period."),
            new MetricErrorInfo(CellNotCalculatedCode, "MetricCellNotCalculated", CannotBeCalculatedHeader, "This metric couldn't be calculated for this cell. Check the metric's formula and the values it uses for this period.")
        };

        /// <summary>
        /// Must be declared after All, because static initializers run in text order and All must
        /// already be filled. ToDictionary throws on duplicate codes, including codes that differ
        /// only by case, so every Code in All must be unique ignoring case.
        /// </summary>
        private static readonly Dictionary<string, MetricErrorInfo> ByCode =
            All.ToDictionary(i => i.Code, i => i, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The small "Metrics" status cards. Each carries only a per-occurrence value, so the header and
    /// the value(s) are composed here rather than in a resolver.
    /// </summary>
    public static class MetricStatusCards
    {
        /// <summary>Card #2 — producing the snapshot.</summary>
        public const string ProcessingResolverName = "MetricProcessing";

        /// <summary>Card #3 — the refresh failed.</summary>
        public const string RefreshWarningResolverName = "MetricRefreshWarning";

        public const string ProcessingHeader = "Metric is recalculating";
        public const string RefreshWarningHeader = "Metric failed to refresh";

        /// <summary>Card #8 — an occurrence that cannot be drilled.</summary>
        public const string NotDrillableResolverName = "MetricNotDrillable";
        public const string NotDrillableHeader = "Metric can't be drilled";

        /// <summary>Card #8 body: <c>&lt;name&gt; can't be drilled right now — &lt;reason&gt;. Refresh …</c>. The reason falls back when absent.</summary>
        public static string NotDrillable(string? name, string? reason)
            => $"{NameOrDefault(name)} can't be drilled right now — {(string.IsNullOrWhiteSpace(reason) ? "its data isn't ready" : reason!.Trim())}. Refresh once the metric is ready and try again.";

        /// <summary>Card #2 body: <c>&lt;name&gt; is being recalculated — cells show values from &lt;when/latest&gt;.</c></summary>
        public static string Processing(string? name, string? updatedAt)
            => $"{NameOrDefault(name)} is being recalculated — {Values(updatedAt)}";

        /// <summary>Card #3 body: <c>&lt;name&gt; could not be refreshed — cells show values from &lt;when/latest&gt;.</c></summary>
        public static string RefreshWarning(string? name, string? updatedAt)
            => $"{NameOrDefault(name)} could not be refreshed — {Values(updatedAt)}";

        /// <summary>
        /// A null, empty or whitespace name becomes "This metric", so each card body still starts
        /// with a subject.
        /// </summary>
        private static string NameOrDefault(string? name) => string.IsNullOrWhiteSpace(name) ? "This metric" : name!;

        /// <summary>
        /// Without a timestamp the sentence ends "cells show the latest values."; with one it names
        /// that time. Either way it ends with a period.
        /// </summary>
        private static string Values(string? updatedAt)
            => string.IsNullOrWhiteSpace(updatedAt) ? "cells show the latest values." : $"cells show values from {updatedAt}.";
    }

    /// <summary>Copy for the unreached-filter card and its details dialog.</summary>
    public static class MetricUnreachedFilterCopy
    {
        public const string ResolverName = "MetricUnreachedFilters";
        public const string Name = "Filter not applied to some cells";
        public const string Description = "These cells show unfiltered values. See details";
        public const string SeeDetails = "See details";
        public const string DialogTitle = "Cells not affected by filters";
        /// <summary>
        /// Copy strings for the card and its dialog; ResolverName identifies the card in the same
        /// way the catalog resolver names do.
        /// </summary>
        public const string DialogIntro = "A filter applies to a cell only when the filtered field is one of the metric's dimensions — where it is not, the cell returns unfiltered values";

        /// <summary>The card header naming the filter and how many cells it missed.</summary>
        public static string Header(string filter, int cells) =>
            $"{filter} doesn't apply to {cells} {(cells == 1 ? "cell" : "cells")}";
    }
}
