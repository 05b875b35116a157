using System.Collections.Generic;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Performance;


namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Turns a function response into processed data and records its timing.
    /// </summary>
    public interface IFunctionsDataProcessing
    {
        /// <param name="keyToAddress"> Key is a logicalKey </param>
        /// <param name="function"> The function object from which we retrieve the schema name from the function schemas</param>
        /// <param name="response"> The function response JSON with logical keys, and metadata</param>
        WidgetProcessedData
            BuildFunctionData(Widget function, FunctionDataResponse response,
                Dictionary<string, string> keyToAddress);

        /// <summary>
        /// Append adds rows to existing flat data instead of replacing it.
        /// </summary>
        void BuildFlatData(Widget function, WidgetProcessedData data, bool append = false);
        /// <summary>
        /// Stops the timing pair for a data call, using the value counts and the request result.
        /// </summary>
        void StopFunctionDataPerformance((FunctionPerformanceSummaryAggregate Aggregate, FunctionPerformanceSummary Summary)
                performanceParams,
            Dictionary<string, long> clientKeyToNumOfValuesSentMap,
            CacheKey serverCacheKey,
            (WidgetProcessedData Result, MultiParamResultHttp Status) result);
    }
}
