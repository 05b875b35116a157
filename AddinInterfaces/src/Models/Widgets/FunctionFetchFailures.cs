using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AddinInterfaces.Models.Errors;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Newtonsoft.Json.Linq;

namespace AddinInterfaces.Models.Widgets
{
    /// <summary>
    /// Turns per-request server failures into the two things a retry needs: a record on the
    /// widget (so the queried values of the failed requests show #N/A) and a grouped,
    /// count-capped feedback message.
    /// </summary>
    public static class FunctionFetchFailures
    {
        public const int MaxReasonLength = 300;
        public const int MaxNamesPerReason = 20;
        public const int MaxReasons = 10;
        public const int MaxNameLength = 80;

        public const string FunctionDeletedReason = "the function was deleted";
        public const string TableArchivedReason = "the function's table is archived";
        public const string CurrencyMissingReason =
            "the selected reporting currency is missing from the function's table";

        private const string UnknownReason = "the data request failed";

        public const string IncompleteRequestReason =
            "The data request for this function did not complete. Refreshing again may fix this.";

        /// <summary>
        /// Records a failure for every queried key of the request. An empty or null
        /// <paramref name="requestKeys"/> means "the whole function".
        /// </summary>
        /// <param name="wholeFunction">
        /// True when the failure is known to be the whole function's, even if the request
        /// carried no keys.
        /// </param>
        public static void Record(Widget function, IEnumerable<string> requestKeys, string reason,
            bool retryable, bool wholeFunction, bool cancelled, bool waitedForReadiness = false)
        {
            // Metric widgets, widgets with a readiness-attempts override and cancelled requests
            // record nothing, so their cells and feedback are left as they are.
            if (function == null || function.Kind == WidgetKind.Metric || function.ReadinessAttemptsOverride.HasValue || cancelled)
                return;

            var keys = (requestKeys ?? Enumerable.Empty<string>()).Where(k => k != null).ToList();
            var requestKeyCount = keys.Count;

            // A request without keys, or a function that has never loaded flat or missing data,
            // counts as a whole-function failure, so its failed keys are not marked as keeping a
            // loaded value.
            var wholeFunctionFailed = wholeFunction || requestKeyCount == 0 || !HasLoadedData(function);

            foreach (var key in keys)
            {
                // A repeated failure of the same key is built from the previous record instead of
                // replacing it blindly.
                function.FailedQueries.AddOrUpdate(key,
                    _ => FetchFailure.After(null, reason, retryable,
                        keepsLoadedValue: !wholeFunctionFailed, waitedForReadiness: waitedForReadiness),
                    (_, previous) => FetchFailure.After(previous, reason, retryable,
                        keepsLoadedValue: !wholeFunctionFailed, waitedForReadiness: waitedForReadiness));
            }

            // Set on every recorded failure, even when only some keys failed and the
            // whole-function error stays unset.
            function.LastFetchFailed = true;

            if (wholeFunctionFailed)
            {
                // Reason and retryability are written before HasFetchError is set.
                function.FetchErrorReason = reason;
                function.FetchErrorRetryable = retryable;
                function.HasFetchError = true;
            }

            LogHelper.Info(
                $"Function data request failed -> function id={WidgetHelpers.SafeSchemaId(function)} " +
                $"keys={requestKeyCount} " +
                $"wholeFunction={wholeFunctionFailed} retryable={retryable}; " +
                $"the affected cells show #N/A");
        }

        private static bool HasLoadedData(Widget function) =>
            function.AccumulatedServerFlatData?.Count > 0 || function.AccumulatedServerMissingData?.Count > 0;

        public static string DisplayName(Widget widget)
        {
            var name = widget?.SchemaName ?? widget?.Key ?? "";
            // Example: a name of 100 characters becomes its first 80 characters followed by "…".
            return name.Length <= MaxNameLength ? name : name.Substring(0, MaxNameLength) + "…";
        }

        /// <summary>
        /// The grouped, count-capped feedback message for the given widgets, or null when none
        /// has a failure to report. The total count is always stated, whatever is dropped for
        /// brevity. A null <paramref name="requestedKeys"/> (or a null result of it) means every
        /// failure of the widget counts; a widget whose requested keys all recovered is not
        /// reported for its whole-function error.
        /// </summary>
        public static string Describe(IEnumerable<Widget> widgets) =>
            Describe(widgets, null);

        public static string Describe(IEnumerable<Widget> widgets, Func<Widget, IEnumerable<string>> requestedKeys)
        {
            if (widgets == null)
                return null;

            var failures = new List<Failure>();

            foreach (var widget in widgets)
            {
                if (widget == null)
                    continue;

                var name = DisplayName(widget);

                // Nulls and duplicates are removed so each requested key is looked up once.
                var keys = requestedKeys?.Invoke(widget)?.Where(k => k != null).Distinct().ToList();

                if (widget.Kind == WidgetKind.Metric)
                {
                    if (widget.MetricErrorCode != null)
                        failures.Add(MetricFailure(name, widget.MetricErrorCode));

                    // A rejected metric query reports the server's own message.
                    foreach (var failed in FailedQueriesOf(widget, keys))
                    {
                        // Rejections keep the server's reason and are never retryable; other
                        // metric failures use the catalog text with the retryability stored on the
                        // failure.
                        failures.Add(IsMetricQueryRejection(failed)
                            ? new Failure(name, failed.Reason, retryable: false, currency: false)
                            : MetricFailure(name, failed.ErrorCode, failed.Retryable));
                    }

                    continue;
                }

                // A whole-function error is left out when every key this refresh asked for has
                // since recovered; with no keys given it is always reported.
                if (widget.HasFetchError && !EveryKeyRecovered(widget, keys))
                    failures.Add(new Failure(name, widget.FetchErrorReason, widget.FetchErrorRetryable, currency: false));

                // Its own reason: an unsupported reporting currency is not an outage.
                if (widget.HasCurrencyMissingError)
                    failures.Add(new Failure(name, CurrencyMissingReason, retryable: false, currency: true));

                foreach (var failed in FailedQueriesOf(widget, keys))
                    failures.Add(new Failure(name, failed.Reason, failed.Retryable,
                        currency: false, keepsLoadedValue: failed.KeepsLoadedValue));
            }

            return failures.Count == 0 ? null : Summarize(failures);
        }

        /// <summary>
        /// Only a catalog code of "INTERNAL_ERROR" is treated as temporary.
        /// </summary>
        public static bool IsRetryableMetricCode(string errorCode) =>
            MetricErrorCatalog.Get(errorCode).Code == "INTERNAL_ERROR";

        /// <summary>
        /// A non-retryable metric query failure whose code is not listed in the catalog, or whose
        /// listed code keeps the server's message.
        /// </summary>
        public static bool IsMetricQueryRejection(FetchFailure failure) =>
            failure != null && !failure.Retryable &&
            (!MetricErrorCatalog.IsListed(failure.ErrorCode) || MetricErrorCatalog.KeepsServerMessage(failure.ErrorCode));

        private static Failure MetricFailure(string name, string errorCode) =>
            MetricFailure(name, errorCode, IsRetryableMetricCode(errorCode));

        /// <summary>
        /// The catalog header + description of the error code.
        /// </summary>
        private static Failure MetricFailure(string name, string errorCode, bool retryable)
        {
            var info = MetricErrorCatalog.Get(errorCode);
            // Example: header "Bad input" with description "Check the range." gives "Bad input.
            // Check the range".
            var reason = info.Header + ". " + info.Description?.TrimEnd('.');
            return new Failure(name, reason, retryable, currency: false);
        }

        /// <summary>
        /// A null or empty key list never counts as recovered, so the whole-function error is still
        /// reported.
        /// </summary>
        private static bool EveryKeyRecovered(Widget widget, IReadOnlyCollection<string> keys) =>
            keys != null && keys.Count > 0 && keys.All(k => widget.RecoveredQueries.ContainsKey(k));

        /// <summary>
        /// The failed queries this refresh asked for, or every failed query when no keys are given.
        /// </summary>
        private static IEnumerable<FetchFailure> FailedQueriesOf(Widget widget, IEnumerable<string> keys)
        {
            // A null list means every failed query; an empty list yields none.
            if (keys == null)
                return widget.FailedQueries.Values.Where(f => f != null);

            return keys
                .Where(k => k != null)
                .Distinct()
                .Select(k => widget.FailedQueries.TryGetValue(k, out var failure) ? failure : null)
                .Where(f => f != null);
        }

        private static string Summarize(List<Failure> failures)
        {
            // Grouped by (retryable, reason): duplicate surfacings of the same reason collapse,
            // distinct reasons keep distinct parts.
            var groups = failures
                .GroupBy(f => (f.Retryable, f.Reason))
                .Select(g => (
                    g.Key.Retryable,
                    g.Key.Reason,
                    Names: g.Select(f => f.Name).Distinct(StringComparer.OrdinalIgnoreCase)
                        .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList()))
                .OrderByDescending(g => g.Names.Count)
                .ThenBy(g => g.Reason, StringComparer.Ordinal)
                .ToList();

            var willNotFix = groups.Where(g => !g.Retryable).ToList();
            var temporary = groups.Where(g => g.Retryable).ToList();

            // Count-capped, but the split never starves a side.
            var temporarySlots = Math.Min(temporary.Count, Math.Max(MaxReasons - willNotFix.Count, 5));
            // Takes what the temporary side leaves, so the two sides together never exceed
            // MaxReasons.
            var willNotFixSlots = Math.Min(willNotFix.Count, MaxReasons - temporarySlots);

            // Counts distinct names across every failure, including those whose reasons are
            // dropped by the caps, so the stated total stays complete.
            var total = failures.Select(f => f.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count();

            var hasMoney = failures.Any(f => !f.Currency);
            var hasCurrency = failures.Any(f => f.Currency);
            // The placeholder wording depends on which kinds of failure are present, either or
            // both.
            var noData = hasMoney && hasCurrency
                ? "#N/A or #UNSUPPORTED_CURRENCY"
                : hasCurrency ? "#UNSUPPORTED_CURRENCY" : "#N/A";

            var keptValues = failures.Any(f => f.KeepsLoadedValue)
                ? ", except cells that already had a value from an earlier fetch, which keep it"
                : "";

            var message = $"{total} DR function(s) did not load data; the affected cells show " +
                          $"{noData}{keptValues}.";

            var willNotFixParts = willNotFix.Take(willNotFixSlots).Select(Part).ToList();
            if (willNotFixParts.Count > 0)
                message += " Refreshing again will not fix these until the cause is fixed: " +
                           string.Join(" | ", willNotFixParts) + ".";

            var temporaryParts = temporary.Take(temporarySlots).Select(Part).ToList();
            if (temporaryParts.Count > 0)
                message += " Temporary failures, refreshing again may fix these: " +
                           string.Join(" | ", temporaryParts) + ".";

            var dropped = new List<string>();
            if (willNotFix.Count > willNotFixSlots)
                dropped.Add($"+{willNotFix.Count - willNotFixSlots} more will-not-fix reasons");
            if (temporary.Count > temporarySlots)
                dropped.Add($"+{temporary.Count - temporarySlots} more temporary reasons");
            if (dropped.Count > 0)
                message += " " + string.Join(", ", dropped) + ".";
            return message;
        }

        /// <summary>
        /// Item3 holds the names already sorted and deduplicated; only the first MaxNamesPerReason
        /// are listed, e.g. 23 names give 20 plus " (+3 more)".
        /// </summary>
        private static string Part((bool, string, List<string>) group)
        {
            var listed = string.Join(", ", group.Item3.Take(MaxNamesPerReason));
            var more = group.Item3.Count > MaxNamesPerReason
                ? $" (+{group.Item3.Count - MaxNamesPerReason} more)"
                : "";
            return $"{group.Item2}: {listed}{more}";
        }

        /// <summary>
        /// Code 0 (a request that was never served), request timeouts, too many requests and
        /// server errors are temporary.
        /// </summary>
        public static bool IsRetryable(MultiParamResultHttp result)
        {
            if (result is null) return false;

            // Code 0 is a request that never got an HTTP response.
            switch ((int)result.HttpCode)
            {
                case 0:
                case (int)HttpStatusCode.RequestTimeout:
                case 429:
                    return true;
            }

            // Any 5xx and above is temporary; other 4xx codes are not.
            return (int)result.HttpCode >= 500;
        }

        public static string ReasonFrom(MultiParamResultHttp result)
        {
            if (!(result is null))
            {
                // A blank body falls through to the status code or client error text.
                var body = result.Content?.Trim();

                // JSON errors can nest: the reason is the distinct leaf messages.
                if (!string.IsNullOrEmpty(body))
                {
                    var messages = MessagesOf(body);
                    if (messages.Count > 0)
                        return string.Join("; ", messages);
                }
            }

            // Otherwise the status code, or for code 0 the client-side error message.
            if (!(result is null))
            {
                // The status code is used only when no JSON message could be extracted.
                if ((int)result.HttpCode != 0)
                    return $"HTTP {(int)result.HttpCode} {result.HttpCode}";

                if (!string.IsNullOrWhiteSpace(result.ErrorMsgHttp))
                    return result.ErrorMsgHttp.Trim();
            }

            return UnknownReason;
        }

        /// <summary>
        /// The non-empty string leaves of a JSON error body. Empty when the body is not JSON.
        /// </summary>
        private static List<string> MessagesOf(string content)
        {
            var messages = new List<string>();
            // Only bodies that start like JSON are parsed, so plain-text bodies skip the exception
            // path.
            if (content[0] != '{' && content[0] != '[')
                return messages;

            try
            {
                Collect(JToken.Parse(content), messages);
            }
            catch (Exception)
            {
                // A parse failure may leave partial messages behind; clearing them falls back to
                // the status code.
                messages.Clear();
            }

            return messages;
        }

        private static void Collect(JToken token, List<string> messages)
        {
            switch (token)
            {
                // Only string leaves are collected; numbers, booleans and nulls are skipped.
                case JValue value when value.Type == JTokenType.String:
                {
                    var text = value.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(text))
                        messages.Add(text);
                    return;
                }
                case JArray array:
                {
                    foreach (var item in array)
                        Collect(item, messages);
                    return;
                }
                case JObject obj:
                {
                    foreach (var property in obj.Properties())
                        Collect(property.Value, messages);
                    return;
                }
            }
        }

        /// <summary>
        /// Digit runs that vary between otherwise identical messages collapse into one group;
        /// the status code of an "HTTP nnn" reason stays.
        /// </summary>
        private static readonly Regex DigitRuns = new Regex(
            @"(?<!^HTTP \d*)\d+",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Example: "HTTP 503 ServiceUnavailable" stays as it is, while "row 12 failed" becomes
        /// "row N failed".
        /// </summary>
        internal static string Normalize(string reason) =>
            DigitRuns.Replace(reason, "N");

        private static string Cut(string reason)
        {
            // Blank reasons become the generic reason, so grouping never keys on an empty string.
            var r = (string.IsNullOrWhiteSpace(reason) ? UnknownReason : reason.Trim());
            return r.Length <= MaxReasonLength ? r : r.Substring(0, MaxReasonLength);
        }

        private readonly struct Failure
        {
            public Failure(string name, string reason, bool retryable, bool currency, bool keepsLoadedValue = false)
            {
                Name = name;
                // Cut happens before Normalize, so the length cap applies to the raw reason, e.g.
                // "timeout after 30s" becomes "timeout after Ns".
                Reason = Normalize(Cut(reason));
                Retryable = retryable;
                Currency = currency;
                KeepsLoadedValue = keepsLoadedValue;
            }

            public string Name { get; }
            public string Reason { get; }
            public bool Retryable { get; }
            public bool Currency { get; }

            // Cells that already had a value keep it, so the message must not promise a
            // uniform "#N/A".
            public bool KeepsLoadedValue { get; }
        }
    }
}
