using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Performance;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;

namespace AddinInterfaces.Functions
{
    public class FunctionsDataProcessingV2 : IFunctionsDataProcessing
    {
        private IAddinManager _addinManager;

        public FunctionsDataProcessingV2(IAddinManager addinManager) => _addinManager = addinManager;

        /// <summary>
        /// Build the Add-in data model (for tables) that contains server keys and values from the server's response model
        /// </summary>
        public WidgetProcessedData BuildFunctionData(Widget function, FunctionDataResponse response, Dictionary<string, string> keyToAddress)
        {
            var clientKeyToMissingValues = function.ClientKeyToMissingValues;
            // Per-row error codes are captured for metrics only.
            var isMetric = function.Kind == WidgetKind.Metric;
            var funcResultsKey = new FunctionResultsDataKey() { FunctionId = function.SchemaId, FunctionVersion = function.Config.ServerUpdateTime, IsMetric = WidgetHelpers.IsMetric(function.Config) };
            var widgetProcessedData = new WidgetProcessedData()
            {
                AccumulatedServerFlatData = new FunctionFlatDataWithKey(funcResultsKey),
                AccumulatedServerMissingData = new FunctionFlatDataWithKey(funcResultsKey),
                NewFunctionClientErrors = new Dictionary<string, FunctionErrorDataList>(StringComparer.InvariantCultureIgnoreCase)
            };

            // Every query result gets a flat-data slot further down, even a failed or empty one.
            // Later steps iterate these slots to decide failure, recovery and row codes.
            foreach (var queryResult in response.QueryResults)
            {
                if (!queryResult.ClientKey.IsNullOrWhiteSpace())
                {
                    widgetProcessedData.PerformanceData[queryResult.ClientKey] = queryResult.Performance;
                }
                var hasServerError = queryResult.ServerErrors?.Any() == true;
                // A query counts as succeeded only when it has no query error and no server
                // errors. An empty result with no errors still counts as succeeded.
                if (queryResult.QueryError == null && !hasServerError)
                {
                    // succeeded queries will be tested for having values in AccumulatedServerFlatData
                    widgetProcessedData.SucceededClientKeys.Add(queryResult.ClientKey);
                }
                if (queryResult.QueryError != null)
                {
                    // Repeated results for the same client key (compared case-insensitively) add
                    // to the same error list rather than replacing it.
                    if (!widgetProcessedData.NewFunctionClientErrors.ContainsKey(queryResult.ClientKey))
                        widgetProcessedData.NewFunctionClientErrors[queryResult.ClientKey] = new FunctionErrorDataList();
                    widgetProcessedData.NewFunctionClientErrors[queryResult.ClientKey]
                        .Add(new FunctionErrorData
                        {
                            Message = queryResult.QueryError.Msg.HtmlDecode(),
                            FullAddress = keyToAddress?.ContainsKey(queryResult.ClientKey) == true ?  keyToAddress[queryResult.ClientKey] : "",
                            ErrorKind = FunctionClientKeyErrorKind.QueryError
                        });
                }
                if (hasServerError)
                {
                    // server errors: could be from any server key, so add them all
                    if (!widgetProcessedData.NewFunctionServerErrors.ContainsKey(queryResult.ClientKey))
                        widgetProcessedData.NewFunctionServerErrors[queryResult.ClientKey] = new FunctionErrorDataList();
                    foreach (var err in queryResult.ServerErrors)
                    {
                        widgetProcessedData.NewFunctionServerErrors[queryResult.ClientKey]
                            .Add(new FunctionErrorData
                            {
                                Message = err.Msg.HtmlDecode(),
                                FullAddress = keyToAddress?.ContainsKey(queryResult.ClientKey) == true ?  keyToAddress[queryResult.ClientKey] : "",
                                ErrorKind = FunctionClientKeyErrorKind.ServerError
                            });
                    }
                }
                if (!widgetProcessedData.AccumulatedServerFlatData.ContainsKey(queryResult.ClientKey))
                    widgetProcessedData.AccumulatedServerFlatData[queryResult.ClientKey] = new FlatDataCaseSensitive();
                // A row with no value but with a server error code is recorded per query (metrics only)
                // instead of being dropped.
                foreach (var resultEntry in queryResult.Res ?? new FunctionDataQueryResultEntries())
                {
                    // Rows without a value are never stored as values. Only a metric with a
                    // non-blank code records them.
                    if (resultEntry.Value == null)
                    {
                        if (isMetric && !resultEntry.ErrorCode.IsNullOrWhiteSpace())
                        {
                            // The assignment inside the condition lets rowCodes refer to the new
                            // dictionary in both branches. Keys compare case-insensitively, while
                            // the flat data itself is case-sensitive.
                            if (!widgetProcessedData.RowErrorCodes.TryGetValue(queryResult.ClientKey, out var rowCodes))
                                widgetProcessedData.RowErrorCodes[queryResult.ClientKey] = rowCodes = NewRowCodes();
                            // Only the first code for a row key is kept; later duplicates within
                            // the same query are ignored.
                            if (!rowCodes.ContainsKey(resultEntry.AllKeys))
                                rowCodes.Add(resultEntry.AllKeys, resultEntry.ErrorCode.Trim());
                        }
                        continue;
                    }
                    // The first value for a row key wins; duplicates later in the same result are
                    // skipped.
                    if (!widgetProcessedData.AccumulatedServerFlatData[queryResult.ClientKey].ContainsKey(resultEntry.AllKeys))
                        widgetProcessedData.AccumulatedServerFlatData[queryResult.ClientKey]
                            .Add(resultEntry.AllKeys, resultEntry.Value.ToNormalizedValue(
                                function.Schema?.FunctionAggType == FunctionAggType.UniqueValues));
                }
            }

            // A key listed as missing gets a slot even if the response did not mention that query
            // at all. Missing rows are stored with the value 0.
            foreach (var clientKey in clientKeyToMissingValues.Keys)
            {
                if (!widgetProcessedData.AccumulatedServerMissingData.ContainsKey(clientKey))
                    widgetProcessedData.AccumulatedServerMissingData[clientKey] = new FlatDataCaseSensitive();
                widgetProcessedData.RowErrorCodes.TryGetValue(clientKey, out var rowCodes);

                foreach (var missingKey in clientKeyToMissingValues[clientKey])
                {
                    // A row that came back with an error code is not missing.
                    if (rowCodes != null && rowCodes.ContainsKey(missingKey))
                        continue;
                    if (!widgetProcessedData.AccumulatedServerMissingData[clientKey].ContainsKey(missingKey))
                    {
                        widgetProcessedData.AccumulatedServerMissingData[clientKey].Add(missingKey, 0);
                    }
                }
            }
            return widgetProcessedData;
        }

        /// <summary>
        /// Build add-in widget data (the final CalculatedData) from the processed data + the existing data (if it's an append request)
        /// </summary>
        public void BuildFlatData(Widget function, WidgetProcessedData data, bool append = false)
        {
            // failed queries (fetch error or per-query error) are removed from the model, never published as zeros
            var failedKeys = RecordFailedQueries(function, data);
            // Must run after RecordFailedQueries, because it reads failedKeys, and before the flat
            // data is merged. It can also replace function.MetricRowErrors itself (through
            // PublishWithNewCodes) before the final assignment below.
            var rowErrors = RecordRowErrors(function, data, failedKeys, append);
            if (append)
            {
                // add/update flatData in function with processedData
                foreach (var key in data.AccumulatedServerFlatData.Keys)
                {
                    // This guard only ensures MergeLeft has a receiver; the next line assigns the
                    // slot again anyway.
                    if (!function.AccumulatedServerFlatData.ContainsKey(key))
                        function.AccumulatedServerFlatData[key] = new FlatDataCaseSensitive();
                    // A failed key is emptied instead of merged, so old values are never shown for
                    // a failed query. For other keys the merge result is then stripped of rows
                    // that now carry an error code. For example, old {a:1,b:2} merged with new
                    // {b:3} and a code for "a" gives a map without "a".
                    function.AccumulatedServerFlatData[key] = failedKeys.Contains(key) ? new FlatDataCaseSensitive() : WithoutRows(
                        // merge flat data results from main response model and from single requests
                        function.AccumulatedServerFlatData[key].MergeLeft(data.AccumulatedServerFlatData[key])
                        , data.RowErrorCodes, key
                    );
                }
                foreach (var key in data.AccumulatedServerMissingData.Keys)
                {
                    if (!function.AccumulatedServerMissingData.ContainsKey(key))
                        function.AccumulatedServerMissingData[key] = new FlatDataCaseSensitive();
                    // merge missing data, dropping rows that came back with an error code
                    function.AccumulatedServerMissingData[key] = failedKeys.Contains(key) ? new FlatDataCaseSensitive() : WithoutRows(function.AccumulatedServerMissingData[key].MergeLeft(data.AccumulatedServerMissingData[key]), data.RowErrorCodes, key);
                }
            }
            else // override
            {
                // A failed query's slot must not hold its last value.
                foreach (var key in failedKeys) 
                {
                    data.AccumulatedServerFlatData[key] = new FlatDataCaseSensitive();
                    if (data.AccumulatedServerMissingData.ContainsKey(key))
                        data.AccumulatedServerMissingData[key] = new FlatDataCaseSensitive();
                }
                // In override mode the processed maps become the widget's maps by reference, so no
                // copy is made. Keys that are absent from this pass disappear from the widget.
                function.AccumulatedServerFlatData = data.AccumulatedServerFlatData;
                // overwrite AccumulatedServerMissingData with processedData
                function.AccumulatedServerMissingData = data.AccumulatedServerMissingData;
            }

            // Per-row error descriptors of metrics; null leaves the current ones in place.
            if (rowErrors != null)
                function.MetricRowErrors = rowErrors;
            function.NewFunctionClientErrors = data.NewFunctionClientErrors;
            function.NewFunctionServerErrors = data.NewFunctionServerErrors;
            // Runs after FailedQueries is updated and after the flat data is swapped in. It
            // compares against this pass's key set, not against the merged widget data.
            RecordRecoveredQueries(function, data, failedKeys, append);
            DumpFlatDataSize(function);
        }


        /// <summary>
        /// Record which query slots came back clean after a fetch error. Tables only.
        /// </summary>
        private static void RecordRecoveredQueries(Widget function, WidgetProcessedData data, HashSet<string> failedKeys, bool append)
        {
            // Markers are kept only for tables that have had a fetch error. A metric, or a widget
            // that never had a fetch error, leaves RecoveredQueries untouched.
            if (function.Kind == WidgetKind.Metric || !function.HasFetchError || data?.AccumulatedServerFlatData == null) 
                return;

            if (!append)
            {
                // rebuild: drop markers of slots that are not part of this pass
                foreach (var key in function.RecoveredQueries.Keys)
                {
                    // Removing keys while enumerating Keys is fine here because RecoveredQueries
                    // is a ConcurrentDictionary (TryRemove), whose Keys property returns a
                    // snapshot.
                    if (!data.AccumulatedServerFlatData.ContainsKey(key)) 
                        function.RecoveredQueries.TryRemove(key, out _);
                }
            }
            foreach (var key in data.AccumulatedServerFlatData.Keys)
            {
                if (key == null)
                    continue;
                // Every non-null key of the pass ends up either removed or set to 0. Within one
                // pass a key is therefore never both failed and recovered.
                if (failedKeys.Contains(key))
                    function.RecoveredQueries.TryRemove(key, out _); // a failure and a recovery never coexist within one pass
                else
                    function.RecoveredQueries[key] = 0;
            }
        }

        /// <summary>
        /// Record the queries that came back with an error, and clear the failure of those that succeeded.
        /// Returns the client keys that failed.
        /// Metric queries persist the per-key server error code.
        /// </summary>
        private static HashSet<string> RecordFailedQueries(Widget function, WidgetProcessedData data)
        {
            var failed = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            if (data?.AccumulatedServerFlatData == null) 
                return failed;

            var isMetric = function.Kind == WidgetKind.Metric;
            foreach (string key in data.AccumulatedServerFlatData.Keys)
            {
                if (key == null)
                    continue;
                string reason = null, errorCode = null, clientMessage = null;
                // A key that the server reported as clean is never treated as failed. Error lists
                // of a succeeded key are not consulted, though in practice a key with errors never
                // enters SucceededClientKeys.
                if (!data.SucceededClientKeys.Contains(key))
                {
                    clientMessage = FirstMessage(data.NewFunctionClientErrors, key);
                    // A query error takes precedence over server errors. A non-null clientMessage
                    // later marks the failure as not retryable.
                    reason = clientMessage ?? FirstMessage(data.NewFunctionServerErrors, key);
                    // The key's server error code, for metrics only.
                    errorCode = isMetric ? data.Metric?.ErrorCodeFor(key) : null;
                }
                if (reason != null)
                {
                    // A query error is not retryable; a metric's server error is retryable only when its code says so.
                    var retryable = clientMessage == null && (!isMetric || FunctionFetchFailures.IsRetryableMetricCode(errorCode));
                    // The update form passes the previous failure to FetchFailure.After, so
                    // repeated failures of the same key build on the earlier record rather than
                    // starting over.
                    function.FailedQueries.AddOrUpdate(key,
                        _ => FetchFailure.After(null, reason, retryable, false, false, errorCode),
                        (_, previous) => FetchFailure.After(previous, reason, retryable, false, false, errorCode));
                    failed.Add(key);
                }
                else
                {
                    // A key with no error this pass clears any earlier failure, including when the
                    // query returned no rows at all.
                    function.FailedQueries.TryRemove(key, out _);
                }
            }
            return failed;
        }

        /// <summary>
        /// Build the pass's per-row error descriptors (append merges onto the existing ones; override replaces).
        /// Returns the descriptors to publish, or null when the pass must leave the current ones in place.
        /// Metric widgets only.
        /// Must run after RecordFailedQueries (consumes its key set).
        /// </summary>
        private static IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> RecordRowErrors(
            Widget function, WidgetProcessedData data, HashSet<string> failedKeys, bool append)
        {
            if (function.Kind != WidgetKind.Metric || data?.AccumulatedServerFlatData == null)
                return null;
            // Merges this pass's codes into function.MetricRowErrors first, so the append branch
            // below starts from current and new codes together. Codes of failed keys are then
            // removed in that branch.
            PublishWithNewCodes(function, data);

            var rows = new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);
            if (!append)
            {
                // Per query: only this pass's codes, for queries that did not fail.
                foreach (var kv in data.RowErrorCodes)
                {
                    // Override mode ignores the existing descriptors entirely: only this pass's
                    // non-empty codes for keys that did not fail are published.
                    if (kv.Key != null && !failedKeys.Contains(kv.Key) && kv.Value.Count > 0)
                        rows[kv.Key] = kv.Value;
                }
            }
            else
            {
                // These existing descriptors already include this pass's codes, merged in by
                // PublishWithNewCodes.
                foreach (var kv in function.MetricRowErrors)
                    rows[kv.Key] = kv.Value;
                foreach (var key in data.AccumulatedServerFlatData.Keys)
                {
                    if (key == null)
                        continue;
                    if (failedKeys.Contains(key))
                    {
                        // A failed query's row codes die with it.
                        rows.Remove(key);
                        continue;
                    }
                    var merged = NewRowCodes();
                    if (rows.TryGetValue(key, out var existing))
                        foreach (var kv in existing)
                            merged[kv.Key] = kv.Value;
                    // Rows that came back with a value or are still missing lose their old code;
                    // this pass's codes win.
                    foreach (var consumedKey in data.AccumulatedServerFlatData[key].Keys)
                        merged.Remove(consumedKey);
                    // The ordering is removal first, then insertion. Old codes of rows that now
                    // have a value or are missing are dropped, and only then are this pass's codes
                    // applied. A row that is both missing now and coded now keeps its new code.
                    if (data.AccumulatedServerMissingData.TryGetValue(key, out var missing) && missing != null)
                        foreach (var missingKey in missing.Keys)
                            merged.Remove(missingKey);
                    if (data.RowErrorCodes.TryGetValue(key, out var codes))
                        foreach (var kv in codes)
                            merged[kv.Key] = kv.Value;
                    if (merged.Count > 0)
                        rows[key] = merged;
                    else
                        rows.Remove(key);
                }
            }
            // Returns the shared empty descriptor set, not null, so an empty result still replaces
            // the current descriptors. Null is returned only by the early exit above.
            return rows.Count > 0 ? rows : Widget.NoMetricRowErrors;
        }

        /// <summary>
        /// Merge this pass's per-row codes into the widget's current descriptors, per query key,
        /// with this pass's codes winning. No-op when the pass has no codes.
        /// </summary>
        private static void PublishWithNewCodes(Widget function, WidgetProcessedData data)
        {
            // Without codes, the current descriptors stay as they are, including those of failed
            // keys until RecordRowErrors filters them.
            if (data.RowErrorCodes.Count == 0)
                return;
            var rows = new Dictionary<string, IReadOnlyDictionary<string, string>>(
                StringComparer.InvariantCultureIgnoreCase);
            foreach (var kv in function.MetricRowErrors)
                rows[kv.Key] = kv.Value;
            foreach (var fetched in data.RowErrorCodes)
            {
                if (fetched.Key == null)
                    continue;
                var merged = NewRowCodes();
                if (rows.TryGetValue(fetched.Key, out var existing))
                    foreach (var kv in existing)
                        merged[kv.Key] = kv.Value;
                foreach (var kv in fetched.Value)
                    merged[kv.Key] = kv.Value;
                // The merged dictionary is a fresh one, so the previous per-key descriptor object
                // is never modified in place.
                rows[fetched.Key] = merged;
            }
            function.MetricRowErrors = rows;
        }

        private static FlatDataCaseSensitive WithoutRows(
            FlatDataCaseSensitive merged, Dictionary<string, Dictionary<string, string>> rowCodes, string clientKey)
        {
            // Rows that came back with an error code in this pass are removed from the merged data.
            if (merged != null && rowCodes != null && rowCodes.TryGetValue(clientKey, out var codes))
                foreach (var key in codes.Keys)
                    merged.Remove(key);
            return merged;
        }

        private static Dictionary<string, string> NewRowCodes() => new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        private static string FirstMessage(Dictionary<string, FunctionErrorDataList> errors, string clientKey)
        {
            // message of the first error for this query; null when this query has no error recorded in this pass
            if (errors == null || !errors.TryGetValue(clientKey, out var list) || list == null || list.Count == 0)
                return null;
            // If the errors exist but all have blank messages, a fixed fallback text is returned.
            // This keeps the result non-null, so the key still counts as failed.
            return list.Select(err => err?.Message).FirstOrDefault(m => !m.IsNullOrWhiteSpace()) ?? "the query failed";
        }

        public void StopFunctionDataPerformance((FunctionPerformanceSummaryAggregate Aggregate, FunctionPerformanceSummary Summary) performanceParams,
            Dictionary<string, long> clientKeyToNumOfValuesSentMap, CacheKey serverCacheKey,
            (WidgetProcessedData Result, MultiParamResultHttp Status) result)
        {
            if (performanceParams.Summary != null)
            {
                performanceParams.Summary.Stop();
                performanceParams.Summary.ApiCacheKey = serverCacheKey.cache_key;
                performanceParams.Summary.NumOfApiTries = result.Status.NumOfTries;
                // If result.Result is null, ClientKeys becomes null. Received counts are per
                // query, not per row of the widget.
                performanceParams.Summary.ClientKeys = result.Result?.AccumulatedServerFlatData.Select(q =>
                {
                    RequestPerformanceSummary reqSummary = null;
                    // A key with no performance entry leaves reqSummary null, so RequestSummary
                    // stays null.
                    result.Result?.PerformanceData.TryGetValue(q.Key, out reqSummary);
                    return new FunctionClientKeyPerformanceSummary()
                    {
                        ClientKey = q.Key, NumOfCalculatedResultsReceived = q.Value.Count,
                        NumOfCalculatedResultsSent = clientKeyToNumOfValuesSentMap.ContainsKey(q.Key) ? clientKeyToNumOfValuesSentMap[q.Key] : 0,
                        RequestSummary = reqSummary?.Build(2)
                    };
                }).ToList();
                // Uses the same source as ClientKeys, so the count matches the list length. If
                // there is no result, the count is 0.
                performanceParams.Summary.NumOfClientKeys = result.Result?.AccumulatedServerFlatData?.Count ?? 0;
                performanceParams.Aggregate?.AddOrUpdate(performanceParams.Summary);
            }
        }

        private void DumpFlatDataSize(Widget function)
        {
            // Log the widget's row count.
            if (WidgetHelpers.IsAnyTableVersion(function.Config))
            {
                var rowCount = function.WidgetDataForTable.Data.Count;
                if (rowCount == 0)
                    LogHelper.Warn(FunctionsDataProcessingMessages.ZeroRowsForTable(function.Key));
                else
                    LogHelper.Info($"Widget {function.Key} rows={rowCount}");
                return;
            }
            if (!WidgetHelpers.IsNewFormula(function.Config))
            {
                LogHelper.Debug($"Widget {function.Key} row count not measured for this widget kind");
                return;
            }
            var serverRows = function.ServerRecordCount;
            // The count is taken after BuildFlatData, so a query that failed still has an empty
            // slot. Such a query counts as queried, not as never queried.
            var neverQueried = (function.AccumulatedServerFlatData?.Count ?? 0) == 0;
            // Zero rows with per-query errors is logged as Debug, because the errors already
            // explain it. Zero rows with no errors is logged as a Warn.
            if (serverRows > 0)
                LogHelper.Info($"Widget {function.Key} rows={serverRows}");
            else if (neverQueried)
                LogHelper.Debug(FunctionsDataProcessingMessages.NoQueryIssuedForFunction(function.Key));
            else if (HasPerQueryErrors(function))
                LogHelper.Debug(FunctionsDataProcessingMessages.ZeroRowsAfterQueryErrors(function.Key));
            else
                LogHelper.Warn(FunctionsDataProcessingMessages.ZeroRowsForFunction(function.Key));

        }

        public static bool HasPerQueryErrors(Widget function) =>
            (function?.NewFunctionClientErrors?.Count ?? 0) > 0 || (function?.NewFunctionServerErrors?.Count ?? 0) > 0;


    }
}
