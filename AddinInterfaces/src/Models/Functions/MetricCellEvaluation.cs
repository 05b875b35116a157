using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AddinInterfaces.Models.Errors;
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Models.Functions
{
    /// <summary>
    /// What a DR.METRIC call's cell should show, weighed against any outcome the
    /// server recorded for it.
    /// </summary>
    public sealed class MetricCellEvaluation
    {
        /// <summary>
        /// Added to a non-negative offset to rebuild an error value as Value2 reports it; an
        /// unnamed error is shown as that offset, so -2146826246 shows as #ERROR(2042).
        /// </summary>
        private const int ComErrorBase = -2146828288;

        /// <summary>
        /// Same number as the #N/A entry in ErrorTexts.
        /// </summary>
        public const int NotAvailableValue2 = -2146826246;

        private MetricCellEvaluation(object value, string error, string errorCode)
        {
            Value = value;
            Error = error;
            ErrorCode = errorCode;
        }

        public object Value { get; }
        public string Error { get; }

        /// <summary>
        /// The stable catalog code behind <see cref="Error"/>, or null when the error is not
        /// one of the add-in's own codes.
        /// </summary>
        public string ErrorCode { get; }

        /// <summary>
        /// The catalog code of the first matching entry, or null when the cell has none.
        /// </summary>
        public static string CellErrorCode(IEnumerable<DataError> entries, string cellAddress)
        {
            return CellErrorEntry(entries, cellAddress)?.ErrorInfo;
        }

        /// <summary>
        /// This cell's provenance entry.
        /// </summary>
        /// <param name="entries">Usually every entry recorded for the cell's worksheet.</param>
        /// <param name="cellAddress">The cell's A1 address.</param>
        public static DataError CellErrorEntry(IEnumerable<DataError> entries, string cellAddress)
        {
            return CellErrorEntries(entries, cellAddress).FirstOrDefault();
        }

        public static IEnumerable<DataError> CellErrorEntries(IEnumerable<DataError> entries, string cellAddress)
        {
            // A null list or blank address matches nothing rather than every entry.
            if (entries == null || string.IsNullOrEmpty(cellAddress))
            {
                return Enumerable.Empty<DataError>();
            }

            // Only metric and placeholder entries recorded for this cell's address.
            return entries.Where(e => e != null
                && (e.DataErrorType == DataErrorType.metricError
                    || e.DataErrorType == DataErrorType.placeholderNotReplaced)
                && string.Equals(e.Address, cellAddress, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// This cell's own row-entry metric error, when there is one.
        /// </summary>
        public static DataError RowCodeEntry(IEnumerable<DataError> entries, string cellAddress)
        {
            if (entries == null || string.IsNullOrEmpty(cellAddress))
            {
                return null;
            }

            // Unlike CellErrorEntry, a placeholder entry never matches here, and neither does a
            // metric entry whose code is not a row-entry code.
            return entries.FirstOrDefault(e => e != null
                && e.DataErrorType == DataErrorType.metricError
                && MetricErrorCatalog.IsRowEntryCode(e.ErrorInfo)
                && string.Equals(e.Address, cellAddress, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A cell's error as the cell should show it now.
        ///
        /// A row-entry code stays only while one of the cell's client keys still has a row
        /// error on the metric; otherwise it is dropped. Any other code falls through unchanged.
        /// </summary>
        public static string LiveCellErrorCode(string cellErrorCode, Widget metric, IEnumerable<string> cellClientKeys)
        {
            // Non-row-entry codes, including null, are returned as given.
            if (!MetricErrorCatalog.IsRowEntryCode(cellErrorCode))
            {
                return cellErrorCode;
            }

            // A row-entry code with no metric, no keys, or no key still in MetricRowErrors is
            // stale, so the cell drops it.
            if (metric == null || cellClientKeys == null
                || !cellClientKeys.Any(k => k != null && metric.MetricRowErrors.ContainsKey(k)))
            {
                return null;
            }

            return cellErrorCode;
        }

        /// <summary>
        /// The recorded fetch failures for the cell's own client keys.
        /// </summary>
        /// <param name="failedQueries">Every recorded failure, keyed by client key.</param>
        /// <param name="cellClientKeys">The cell's own RemoteKeyNames.</param>
        public static List<FetchFailure> FailuresOf(IReadOnlyDictionary<string, FetchFailure> failedQueries, IEnumerable<string> cellClientKeys)
        {
            // Missing inputs yield an empty list, never null, so callers can pass the result
            // straight to FailedQueryErrorCode or FailedQueryRejection.
            if (failedQueries == null || cellClientKeys == null)
            {
                return new List<FetchFailure>();
            }

            // One entry per distinct key.
            return cellClientKeys
                .Where(k => k != null)
                .Distinct()
                .Select(k =>
                {
                    FetchFailure failure;
                    return failedQueries.TryGetValue(k, out failure) ? failure : null;
                })
                .Where(f => f != null)
                .ToList();
        }

        /// <summary>
        /// The one catalog code every recorded failure shares.
        ///
        /// Null for none, for a mixture of codes, and whenever any failure is a metric
        /// query rejection.
        /// </summary>
        public static string FailedQueryErrorCode(IEnumerable<FetchFailure> failedQueries)
        {
            // Null failures are skipped; an all-null or empty input ends with no codes and returns
            // null.
            List<FetchFailure> failures = (failedQueries ?? Enumerable.Empty<FetchFailure>()).Where(f => f != null).ToList();

            // Rejections are left to FailedQueryRejection so their server text is relayed instead
            // of a catalog code.
            if (failures.Any(FunctionFetchFailures.IsMetricQueryRejection))
            {
                return null;
            }

            // Take(2) is enough to tell one shared code from a mixture without reading every
            // failure.
            List<string> codes = failures
                .Select(f => MetricErrorCatalog.Get(f.ErrorCode).Code)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(2)
                .ToList();

            if (codes.Count != 1)
            {
                return null;
            }

            return codes[0];
        }

        /// <summary>
        /// The one reason every recorded failure shares, relayed verbatim, when every
        /// failure is a metric query rejection.
        /// </summary>
        public static string FailedQueryRejection(IEnumerable<FetchFailure> failedQueries)
        {
            List<FetchFailure> failures = (failedQueries ?? Enumerable.Empty<FetchFailure>()).Where(f => f != null).ToList();
            // A mixture of rejections and other failures yields null here as well as from
            // FailedQueryErrorCode.
            if (failures.Count == 0 || !failures.All(FunctionFetchFailures.IsMetricQueryRejection))
            {
                return null;
            }

            // Reasons are compared exactly, so only identical texts count as one.
            List<string> reasons = failures
                .Select(f => f.Reason?.Trim())
                .Distinct(StringComparer.Ordinal)
                .Take(2)
                .ToList();

            // A single blank or whitespace-only reason is treated like no reason at all.
            if (reasons.Count != 1 || string.IsNullOrEmpty(reasons[0]))
            {
                return null;
            }

            return reasons[0];
        }

        /// <summary>
        /// The code's catalog description. For RANGE_NOT_SUPPORTED_IN_WINDOW the text names
        /// the formula's own window verb, when the formula has one.
        /// </summary>
        private static string DescriptionFor(MetricErrorInfo info, string formula)
        {
            // Every other code uses its catalog description as is.
            if (!string.Equals(info.Code, "RANGE_NOT_SUPPORTED_IN_WINDOW", StringComparison.OrdinalIgnoreCase))
            {
                return info.Description;
            }

            Match verb = WindowVerb.Match(formula ?? string.Empty);
            // ROLLINGMONTHS is shortened to RM; with no verb in the formula, null goes to
            // WindowDisplayName.
            string name = verb.Success
                ? (string.Equals(verb.Groups[1].Value, "ROLLINGMONTHS", StringComparison.OrdinalIgnoreCase) ? "RM" : verb.Groups[1].Value)
                : null;

            return MetricErrorCatalog.RangeNotSupportedInWindowText(MetricErrorCatalog.WindowDisplayName(name));
        }

        public static MetricCellEvaluation Evaluate(
            string formula,
            object value2,
            string metricErrorCode,
            string cellErrorCode = null,
            string queryRejection = null)
        {
            // Checked first so a cell without any metric call gets this message even when metrics
            // are disabled.
            if (!MetricFunctions.HasMetricCall(formula))
            {
                return new MetricCellEvaluation(
                    null,
                    "this cell does not call a metric; evaluate a DR.GET with functionName, fieldName and rowMember",
                    null);
            }

            // A cell that has a metric call but does not pass CallsMetric is reported as an
            // account with metrics turned off.
            if (!MetricFunctions.CallsMetric(formula))
            {
                return new MetricCellEvaluation(null, "metrics in Excel are not enabled for this account", null);
            }

            // Only an int Value2 is read as an Excel error; any other value, including null, is
            // passed through as the result.
            if (value2 is int errCode)
            {
                string sheetError = ErrorTexts.TryGetValue(errCode, out var named)
                    ? named
                    : "#ERROR(" + (errCode - ComErrorBase) + ")";

                // The most specific reason wins: the cell's own code, then the metric's,
                // then the server's rejection, then the generic guess.
                if (cellErrorCode != null)
                {
                    var info = MetricErrorCatalog.Get(cellErrorCode);
                    return new MetricCellEvaluation(null, sheetError + ": " + info.Header + " - " + DescriptionFor(info, formula), cellErrorCode);
                }

                // The metric-level code uses its plain description; only the cell's own code gets
                // the window-verb wording.
                if (metricErrorCode != null)
                {
                    var info = MetricErrorCatalog.Get(metricErrorCode);
                    return new MetricCellEvaluation(null, sheetError + ": " + info.Header + " - " + info.Description, metricErrorCode);
                }

                if (queryRejection != null)
                {
                    return new MetricCellEvaluation(
                        null,
                        sheetError + ": the server rejected this metric query: " + queryRejection + ". " +
                        "Refreshing again will not fix it; correct the formula's parameters",
                        null);
                }

                // Reached when the cell errors but no code or rejection explains it.
                return new MetricCellEvaluation(
                    null,
                    sheetError + ": the metric has no value for these parameters, or its data is not loaded; " +
                    "run refresh_ribbon and evaluate again",
                    null);
            }

            return new MetricCellEvaluation(value2, null, null);
        }

        // Excel error values as a cell's Value2 reports them.
        private static readonly Dictionary<int, string> ErrorTexts = new Dictionary<int, string>
        {
            [-2146826288] = "#NULL!",
            [-2146826281] = "#DIV/0!",
            [-2146826273] = "#VALUE!",
            [-2146826265] = "#REF!",
            [-2146826259] = "#NAME?",
            [-2146826252] = "#NUM!",
            [-2146826246] = "#N/A",
            [-2146826245] = "#GETTING_DATA",
            [-2146826243] = "#SPILL!",
            [-2146826242] = "#CONNECT!",
            [-2146826241] = "#BLOCKED!",
            [-2146826240] = "#UNKNOWN!",
            [-2146826239] = "#FIELD!",
            [-2146826238] = "#CALC!",
        };

        /// <summary>
        /// Matches only a verb followed directly by an opening parenthesis, in any letter case.
        /// </summary>
        private static readonly Regex WindowVerb = new Regex(
            "DR\\.METRIC\\.(MTD|QTD|YTD|MTG|QTG|YTG|ROLLINGMONTHS)\\(",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
