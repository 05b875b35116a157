using System.Collections.Generic;
using System.IO;
using System.Linq;
using AddinInterfaces;
using AddinInterfaces.Functions;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Performance;
using AddinInterfaces.Models.Widgets;
using Newtonsoft.Json;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces functions data processing: a server response turned into a formula widget's data, and its timing.</summary>
    public class FunctionsDataTests
    {
        static FunctionsDataTests() => ExcelStandIn.Init();

        private static readonly IFunctionsDataProcessing Processing =
            FunctionsDataProcessingProvider.GetFunctionsDataProcessing(HandedIn<IAddinManager>.With());

        private static Widget NewFormula()
        {
            var widget = new Widget("Book1.xlsx", 7, 1, WidgetKind.Formula) { Config = new WidgetConfig { NewFormula = true, TableMode = false } };
            widget.ClientKeyToMissingValues["q4"] = new HashSet<string> { "X_1" };
            return widget;
        }

        private static FunctionDataResponse Response(string json) => JsonConvert.DeserializeObject<FunctionDataResponse>(json);

        [Fact]
        public void ResponseBecomesWidgetDataAndFailedQueriesAreRecorded()
        {
            Assert.IsType<FunctionsDataProcessingV2>(Processing);
            var widget = NewFormula();
            var response = Response("{\"query_results\":[" +
                "{\"client_key\":\"q1\",\"res\":[{\"k\":[\"EU\",7],\"v\":5},{\"k\":[\"US\",7],\"v\":[\"a\",null,\"b\"]},{\"k\":[\"EU\",7],\"v\":9},{\"k\":[\"XX\"],\"v\":null}]}," +
                "{\"client_key\":\"q2\",\"error\":{\"Msg\":\"bad &amp; field\"}}," +
                "{\"client_key\":\"q3\",\"server_errors\":[{\"msg\":\"timeout\"}]}]}");

            var data = Processing.BuildFunctionData(widget, response, new Dictionary<string, string> { ["q2"] = "Sheet1!$A$1" });

            Assert.Equal(new Dictionary<string, object> { ["EU_7"] = 5L, ["US_7"] = "a,,b" }, data.AccumulatedServerFlatData["q1"]);
            Assert.Equal(new[] { "q1" }, data.SucceededClientKeys);
            var clientError = data.NewFunctionClientErrors["q2"].Single();
            Assert.Equal(("bad & field", "Sheet1!$A$1"), (clientError.Message, clientError.FullAddress));
            Assert.Equal(0, data.AccumulatedServerMissingData["q4"]["X_1"]);

            Processing.BuildFlatData(widget, data);

            Assert.Same(data.AccumulatedServerFlatData, widget.AccumulatedServerFlatData);
            Assert.Empty(widget.AccumulatedServerFlatData["q2"]);
            Assert.Equal(("bad & field", false), (widget.FailedQueries["q2"].Reason, widget.FailedQueries["q2"].Retryable));
            Assert.Equal(("timeout", true), (widget.FailedQueries["q3"].Reason, widget.FailedQueries["q3"].Retryable));
            Assert.False(widget.FailedQueries.ContainsKey("q1"));
            Assert.True(FunctionsDataProcessingV2.HasPerQueryErrors(widget));
        }

        [Fact]
        public void AppendPassMergesValuesAndClearsRecoveredFailures()
        {
            var widget = NewFormula();
            Processing.BuildFlatData(widget, Processing.BuildFunctionData(widget, Response(
                "{\"query_results\":[{\"client_key\":\"q1\",\"res\":[{\"k\":[\"EU\"],\"v\":1},{\"k\":[\"US\"],\"v\":2}]},{\"client_key\":\"q2\",\"error\":{\"Msg\":\"x\"}}]}"), null));

            Processing.BuildFlatData(widget, Processing.BuildFunctionData(widget, Response(
                "{\"query_results\":[{\"client_key\":\"q1\",\"res\":[{\"k\":[\"US\"],\"v\":3}]},{\"client_key\":\"q2\",\"res\":[{\"k\":[\"EU\"],\"v\":4}]}]}"), null), append: true);

            Assert.Equal(new Dictionary<string, object> { ["EU"] = 1L, ["US"] = 3L }, widget.AccumulatedServerFlatData["q1"]);
            Assert.Equal(4L, widget.AccumulatedServerFlatData["q2"]["EU"]);
            Assert.Empty(widget.FailedQueries);
            Assert.False(FunctionsDataProcessingV2.HasPerQueryErrors(widget));
        }

        [Fact]
        public void PerformanceOfADataCallIsCollectedPerWidget()
        {
            var widget = NewFormula();
            var data = Processing.BuildFunctionData(widget, Response(
                "{\"query_results\":[{\"client_key\":\"q1\",\"performance\":{\"total_time\":1.23456,\"wait_time\":0.5,\"task_id\":3},\"res\":[{\"k\":[\"EU\"],\"v\":1},{\"k\":[\"US\"],\"v\":2}]}]}"), null);
            var aggregate = new FunctionPerformanceSummaryAggregate();
            var summary = new FunctionPerformanceSummary { Id = 7 };
            summary.Start();

            Processing.StopFunctionDataPerformance((aggregate, summary), new Dictionary<string, long> { ["q1"] = 8 },
                new CacheKey { cache_key = "ck1" }, (data, new MultiParamResultHttp { NumOfTries = 2 }));

            var collected = aggregate.GetById(7);
            Assert.Same(summary, collected);
            Assert.Equal(("ck1", 2, 1), (collected.ApiCacheKey, collected.NumOfApiTries, collected.NumOfClientKeys));
            var key = collected.ClientKeys.Single();
            Assert.Equal(("q1", 2L, 8L, 1.23, 3), (key.ClientKey, key.NumOfCalculatedResultsReceived, key.NumOfCalculatedResultsSent, key.RequestSummary.TotalTime, key.RequestSummary.TaskId));
            Assert.NotNull(collected.TotalTime);
        }

        [Fact]
        public void PerformanceCollectorHooksRecordNothing()
        {
            var csv = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv");
            PerformanceCollector.StartBlock("refresh");
            PerformanceMacros.RECORD_METRIC("rows", 10);
            PerformanceCollector.EndBlock("refresh");
            PerformanceCollector.ExportToCsv(csv);

            Assert.Equal(string.Empty, PerformanceCollector.GenerateReport());
            Assert.False(File.Exists(csv));
        }
    }
}
