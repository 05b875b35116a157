using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Interface;
using Talvezo.DotNet.Utils.Json;
using Xunit;

namespace Base.Tests
{
    public class UtilsTests
    {
        static UtilsTests() => TestLog.Init();

        private class Item : ISearchableItem
        {
            public string Key;
            public string GetKey() => Key;
        }

        [Fact]
        public void Retry_StopsAtFirstSuccess_AndRetriesFailuresAndExceptions()
        {
            var calls = 0;
            var used = 0;
            Assert.True(Retry.DoWithRetry(() => ++calls == 3 || (calls == 1 ? throw new Exception() : false),
                TimeSpan.Zero, 5, onFinishedCallback: n => used = n));
            Assert.Equal(3, calls);
            Assert.Equal(3, used);

            calls = 0;
            Assert.False(Retry.DoWithRetry(() => { calls++; return false; }, TimeSpan.Zero, 4, retryCallback: i => i < 1));
            Assert.Equal(2, calls);
        }

        [Fact]
        public void RunCmdLine_WithoutWaiting_StillReadsTheChildsOutput()
        {
            var marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var cmd = Talvezo.DotNet.WinUtils.ProcessUtils.CMD_EXE;
            // cmd.exe is not on this system; sh takes the same place.
            Talvezo.DotNet.WinUtils.ProcessUtils.CMD_EXE = "/bin/sh";
            try
            {
                // More output than a pipe holds, then a mark that all of it was written.
                Assert.Equal(0, Talvezo.DotNet.WinUtils.ProcessUtils.RunCmdLineGetExitCode($"-c \"printf '%100000s' && touch {marker}\"", false, false));
                Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(marker), 20000));
            }
            finally
            {
                Talvezo.DotNet.WinUtils.ProcessUtils.CMD_EXE = cmd;
                File.Delete(marker);
            }
        }

        [Fact]
        public void UserErrorMessage_StripsTheServerTextsQuotes()
        {
            Assert.Equal("locked", new MultiParamResultHttp { ErrorMsgHttp = "\"locked\"" }.UserErrorMessage);
            Assert.Equal("\"", new MultiParamResultHttp { ErrorMsgHttp = "\"" }.UserErrorMessage);
        }

        [Fact]
        public void SearchableQueue_TracksKeysWithoutCase_UntilDequeued()
        {
            var queue = new SearchableQueue<Item>();
            queue.Enqueue(new Item { Key = "AB" });
            queue.Enqueue(new Item { Key = "cd" });
            Assert.True(queue.Exists("ab"));
            Assert.Equal("AB", queue.Dequeue().Key);
            Assert.False(queue.Exists("AB"));
            Assert.Equal(1, queue.Count());

            // A key queued twice stays until its last item is dequeued.
            queue.Enqueue(new Item { Key = "cd" });
            queue.Dequeue();
            Assert.True(queue.Exists("CD"));
            queue.Dequeue();
            Assert.False(queue.Exists("cd"));
        }

        [Fact]
        public void ParenthesesValidator_ChecksNestingAndFindsTheClosingPosition()
        {
            var validator = new ParenthesesValidator();
            Assert.True(validator.ValidateParenthesesBalanced("f(a[1], {b})"));
            Assert.False(validator.ValidateParenthesesBalanced("f(a]"));
            Assert.False(validator.ValidateParenthesesBalanced("f((a)"));
            Assert.Equal(7, ParenthesesValidator.GetFirstBalancedPosition("x(a(b)c)d", 0));
            Assert.Equal(-1, ParenthesesValidator.GetFirstBalancedPosition("x(a(b", 0));
        }

        [Fact]
        public async Task StreamingRowsJsonWriter_MergesChunks_AndJsonRowStreamReadsThemBack()
        {
            // The writer takes one JSON object a read, as they arrive from the server.
            var chunk = "{\"fields\":[{\"name\":\"a\"}],\"data\":[[1,\"x\"]]}";
            var input = new MemoryStream(Encoding.UTF8.GetBytes(chunk + chunk.Replace("x", "y").Replace("[1,", "[2,")));
            var file = Path.GetTempFileName();
            await new StreamingRowsJsonWriter(input, bufferSize: chunk.Length).WriteJsonAsync(file);

            void AssertMerged()
            {
                using var stream = new JsonRowStream<List<Dictionary<string, string>>, List<object>>(file);
                Assert.Equal("a", stream.ReadFields()[0]["name"]);
                var rows = stream.ReadNextBatch();
                Assert.Equal(2, rows.Count);
                Assert.Equal("y", rows[1][1]?.ToString());
            }
            AssertMerged();

            // Both objects in one read, the first with its data before its fields.
            var dataFirst = "{\"data\":[[1,\"x\"]],\"fields\":[{\"name\":\"a\"}]}\n";
            await new StreamingRowsJsonWriter(new MemoryStream(Encoding.UTF8.GetBytes(dataFirst + chunk.Replace("x", "y").Replace("[1,", "[2,")))).WriteJsonAsync(file);
            AssertMerged();

            // An object cut off at the end of the input is an error, not a shorter file.
            await Assert.ThrowsAnyAsync<System.Text.Json.JsonException>(() =>
                new StreamingRowsJsonWriter(new MemoryStream(Encoding.UTF8.GetBytes(chunk + chunk.Substring(0, 20)))).WriteJsonAsync(file));
            File.Delete(file);
        }

        [Fact]
        public void JsonRowStream_ReadsValuesAcrossTheBufferEnd_AndDataBeforeFields()
        {
            (string Field, List<List<object>> Rows) Read(string json, int? bufferSize = null)
            {
                var file = Path.GetTempFileName();
                File.WriteAllText(file, json);
                try
                {
                    var read = Task.Run(() =>
                    {
                        using var stream = new JsonRowStream<List<Dictionary<string, string>>, List<object>>(file, bufferSize);
                        return (stream.ReadFields()[0]["name"], stream.ReadNextBatch());
                    });
                    Assert.True(read.Wait(TimeSpan.FromSeconds(20)), "the read did not end");
                    return read.Result;
                }
                finally
                {
                    File.Delete(file);
                }
            }

            string a = new string('a', 5000), b = new string('b', 15000);
            // A long cell that crosses the end of a 16 KB buffer.
            var crossing = Read("{\"fields\":[{\"name\":\"f\"}],\"data\":[[\"" + a + "\"],[\"" + b + "\"]]}", 16384);
            Assert.Equal(new object[] { a, b }, crossing.Rows.Select(r => r[0]));
            // Fields that cross the buffer end.
            var deep = Read("{\"pad\":\"" + new string('p', 12000) + "\",\"fields\":[{\"name\":\"" + a + "\"}],\"data\":[[1]]}", 16384);
            Assert.Equal((a, 1L), (deep.Field, deep.Rows.Single()[0]));
            // The data before the fields.
            var first = Read("{\"data\":[[1,\"x\"],[2,\"y\"]],\"fields\":[{\"name\":\"f\"}]}");
            Assert.Equal(("f", "1x,2y"), (first.Field, string.Join(",", first.Rows.Select(r => $"{r[0]}{r[1]}"))));
        }
    }
}
