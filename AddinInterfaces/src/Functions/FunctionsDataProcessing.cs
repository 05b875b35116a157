/*
 * Turns a widget query response into per-client-key value maps, error lists and timing data, then
 * stores them on the widget and logs the result. BuildFunctionData walks each query result once,
 * grouping values, query errors, server errors and performance by client key, and then adds a zero
 * for each expected value the server did not return. BuildFlatData copies that WidgetProcessedData
 * onto the widget, either replacing or merging the value maps, and then logs the row count through
 * DumpFlatDataSize. StopFunctionDataPerformance reads the same processed data afterwards to fill a
 * performance summary with per-key counts.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Performance;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models.Functions;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Functions
{
    public class FunctionsDataProcessing : IFunctionsDataProcessing
    {
        private IAddinManager _addinManager;

        public FunctionsDataProcessing(IAddinManager addinManager)
        {
            _addinManager = addinManager;
        }

        public WidgetProcessedData BuildFunctionData(Widget function, FunctionDataResponse response,
            Dictionary<string, string> keyToAddress)
        {
            // Read once per call; when on, a second map of only the server's own values is kept in
            // RawServerFlatData, next to FlatDataNew.
            var FeatureDynamicRangeSuppressZeros = _addinManager.HasFeatureFlag("dynamic_range_suppress_zeros");
            var clientKeyToMissingValues = function.ClientKeyToMissingValues;
            // Client errors are keyed case-insensitively, so keys that differ only in letter case
            // share one error list.
            var flatDataResult = new WidgetProcessedData
            {
                FlatDataNew = new(),
                NewFunctionClientErrors = new(StringComparer.InvariantCultureIgnoreCase),
            };

            foreach (var res in response.QueryResults)
            {

                // Performance is kept only for non-blank keys, and a later result with the same
                // key overwrites an earlier one.
                if (!res.ClientKey.IsNullOrWhiteSpace())
                {
                    flatDataResult.PerformanceData[res.ClientKey] = res.Performance;
                }

                if (res.QueryError != null)
                {
                    // Several results with the same client key add to one list instead of
                    // replacing it; FullAddress falls back to "" when there is no map or the key
                    // is not in it.
                    if (!flatDataResult.NewFunctionClientErrors.ContainsKey(res.ClientKey))
                        flatDataResult.NewFunctionClientErrors[res.ClientKey] = new();
                    flatDataResult.NewFunctionClientErrors[res.ClientKey].Add(new()
                    {
                        Message = res.QueryError.Msg.HtmlDecode(),
                        FullAddress = keyToAddress != null && keyToAddress.ContainsKey(res.ClientKey) ? keyToAddress[res.ClientKey] : "",
                        ErrorKind = FunctionClientKeyErrorKind.QueryError
                    });
                }

                // Each server error on a result becomes its own entry under that result's client
                // key.
                if (res.ServerErrors != null && res.ServerErrors.Any())
                {
                    if (!flatDataResult.NewFunctionServerErrors.ContainsKey(res.ClientKey))
                        flatDataResult.NewFunctionServerErrors[res.ClientKey] = new();

                    foreach (var serverError in res.ServerErrors)
                    {
                        flatDataResult.NewFunctionServerErrors[res.ClientKey].Add(new()
                        {
                            Message = serverError.Msg.HtmlDecode(),
                            FullAddress = keyToAddress != null && keyToAddress.ContainsKey(res.ClientKey) ? keyToAddress[res.ClientKey] : "",
                            ErrorKind = FunctionClientKeyErrorKind.ServerError
                        });
                    }
                }

                // init
                if (!flatDataResult.FlatDataNew.ContainsKey(res.ClientKey))
                {
                    // The map is created even when the result carries no values, so every client
                    // key in the response appears in FlatDataNew.
                    flatDataResult.FlatDataNew[res.ClientKey] = new();
                    if (FeatureDynamicRangeSuppressZeros)
                    {
                        flatDataResult.RawServerFlatData[res.ClientKey] = new();
                    }
                }

                // Null values are dropped so they take no key and can still be filled with zero by
                // the missing-value pass below.
                var resWithoutNulls = res.Res.Where(v => v.Value != null);

                foreach (var thisLine in resWithoutNulls)
                {
                    var allKeys = thisLine.AllKeys;

                    // existing values will take precedence on new values
                    if (!flatDataResult.FlatDataNew[res.ClientKey].ContainsKey(thisLine.AllKeys))
                    {
                        // Values are normalized in unique-values mode only when the function
                        // aggregates UniqueValues; the raw copy is written only when this first
                        // value is kept.
                        flatDataResult.FlatDataNew[res.ClientKey].Add(allKeys, thisLine.Value.ToNormalizedValue(function.Schema.FunctionAggType == FunctionAggType.UniqueValues));
                        if (FeatureDynamicRangeSuppressZeros)
                        {
                            flatDataResult.RawServerFlatData[res.ClientKey].Add(allKeys, thisLine.Value.ToNormalizedValue(function.Schema.FunctionAggType == FunctionAggType.UniqueValues));
                        }
                    }
                    
                }
            }

            // Fills expected but unreturned values with zero, e.g. missing values A and B with A=5
            // from the server gives A=5, B=0. RawServerFlatData gets no zeros, so it holds only
            // server values.
            foreach (var clientKey in clientKeyToMissingValues.Keys)
            {
                if (!flatDataResult.FlatDataNew.ContainsKey(clientKey))
                    flatDataResult.FlatDataNew[clientKey] = new();

                foreach (var missingKeyValue in clientKeyToMissingValues[clientKey])
                {
                    if (!flatDataResult.FlatDataNew[clientKey].ContainsKey(missingKeyValue))
                        flatDataResult.FlatDataNew[clientKey].Add(missingKeyValue, 0);
                }
            }


            return flatDataResult;
        }

        /// <summary>
        /// With append the value maps are merged per client key; otherwise the widget takes the
        /// processed map itself. Errors and raw data are replaced in both cases.
        /// </summary>
        public void BuildFlatData(Widget function, WidgetProcessedData data, bool append = false)
        {
            if (append)
            {
                foreach (var clientKey in data.FlatDataNew.Keys)
                {
                    if (!function.FlatDataNew.ContainsKey(clientKey)) function.FlatDataNew[clientKey] = new();
                    function.FlatDataNew[clientKey] = function.FlatDataNew[clientKey].MergeLeft([data.FlatDataNew[clientKey]]);
                }
            }
            else
            {
                function.FlatDataNew = data.FlatDataNew;
            }

            function.NewFunctionClientErrors = data.NewFunctionClientErrors;
            function.NewFunctionServerErrors = data.NewFunctionServerErrors;
            function.RawServerFlatData = data.RawServerFlatData;

            DumpFlatDataSize(function);
        }

        /// <summary>
        /// Item2 is the summary being finished and Item1 the aggregate it is added to; nothing
        /// happens when the summary is null.
        /// </summary>
        public void StopFunctionDataPerformance((FunctionPerformanceSummaryAggregate, FunctionPerformanceSummary) performanceParams,
            Dictionary<string, long> clientKeyToNumOfValuesSentMap, CacheKey serverCacheKey,
            (WidgetProcessedData, MultiParamResultHttp) result)
        {
            if (performanceParams.Item2 != null)
            {
                performanceParams.Item2.Stop();
                performanceParams.Item2.ApiCacheKey = serverCacheKey.cache_key;
                performanceParams.Item2.NumOfApiTries = result.Item2.NumOfTries;
                // Received counts the entries in each key's map, including zero-filled missing
                // values; sent falls back to 0 for keys absent from the sent map.
                performanceParams.Item2.ClientKeys = result.Item1?.FlatDataNew.Select(q =>
                {
                    RequestPerformanceSummary perfData = null;
                    result.Item1?.PerformanceData.TryGetValue(q.Key, out perfData);
                    return new FunctionClientKeyPerformanceSummary
                    {
                        ClientKey = q.Key,
                        NumOfCalculatedResultsReceived = q.Value.Count,
                        NumOfCalculatedResultsSent = clientKeyToNumOfValuesSentMap.ContainsKey(q.Key)
                            ? clientKeyToNumOfValuesSentMap[q.Key]
                            : 0,
                        RequestSummary = perfData?.Build(2)
                    };
                }).ToList();
                // Becomes 0 when there is no processed data or no map.
                performanceParams.Item2.NumOfClientKeys = (result.Item1?.FlatDataNew?.Count).GetValueOrDefault();
                performanceParams.Item1?.AddOrUpdate(performanceParams.Item2);
            }
        }

        /// <summary>
        /// Table widgets count table rows, new-formula widgets count client keys in FlatDataNew,
        /// and any other widget counts 0 and so always logs the no-query warning.
        /// </summary>
        public void DumpFlatDataSize(Widget function)
        {
            int? numOfRows = function.Config.IsAnyTableVersion()
                ? function.WidgetDataForTable.Data.Count
                : function.Config.IsNewFormula()
                    ? function.FlatDataNew?.Count
                    : 0;

            numOfRows = numOfRows ?? 0;

            if (numOfRows == 0)
            {
                LogHelper.Warn(function.Config.IsAnyTableVersion()
                    ? FunctionsDataProcessingMessages.ZeroRowsForTable(function.Key)
                    : FunctionsDataProcessingMessages.NoQueryIssuedForFunction(function.Key));
                return;
            }

            LogHelper.Info($"Widget {function.Key} data record count {numOfRows}");
        }
    }

    /// <summary>
    /// Builds the warning texts logged when a widget ends up with no rows.
    /// </summary>
    public static class FunctionsDataProcessingMessages
    {
        public static string NoQueryIssuedForFunction(string widgetKey)
            => $"Widget {widgetKey} was asked for nothing this refresh - no DR.GET cell requested a value, so no query was sent.";

        public static string ZeroRowsForFunction(string widgetKey)
            => $"Widget {widgetKey} issued queries and the source returned no rows.";

        public static string ZeroRowsForTable(string widgetKey)
            => $"Widget {widgetKey} returned no rows - the source is empty, or its filters match nothing.";

        public static string ZeroRowsAfterQueryErrors(string widgetKey)
            => $"Widget {widgetKey} returned no rows because its queries reported errors - not an empty source.";
    }
}
