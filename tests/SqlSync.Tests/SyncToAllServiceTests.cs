using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LormeVio.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLSyncBL;
using SyncInterfaces.Models;
using SyncToAll.Commands;
using SyncToAllServiceCommon.Models;
using Xunit;

namespace SqlSync.Tests
{
    // The SQL sync service (SyncToAll + Talvezo) as Program joins it, against the backend stand-in and a SQLite ODBC source.
    // One class, so its tests run one at a time: they share the process-wide driver loader (so does OutboxRunTests).
    [Collection("SyncToAll service")]
    public class SyncToAllServiceTests
    {
        [Fact]
        public void Start_ResetsRunningQueries_AndPollingKeepsOneWatcherPerDataQuery()
        {
            using (var h = new Harness())
            {
                h.StandIn.Seed("integrations.json", new[] { h.Integration() });
                // a query row left running when the service stopped
                h.Context.FilesDao.AddOrUpdate(DBFile.Create("41", SyncStatus.Query, 41, DateTime.UtcNow, DateTime.UtcNow));

                h.Start();

                Assert.Equal(SyncStatus.NotStarted, h.Context.FilesDao.GetFileByKey("41").Status);
                Assert.Equal("{\"machine_id\":\"" + h.Context.MachineKey + "\",\"Drivers_list\":\"sql\",\"clients_list\":[\"ODBC\",\"Probe\"]}",
                    File.ReadAllText(h.StandIn.Received("polling").Single()));
                var first = Assert.Single(h.Providers());
                Assert.Equal(41, first.DataContext.FileBoxId);
                Assert.True(Harness.WaitFor(() => h.StandIn.Received("login").Length == 1));

                h.Tick();
                Assert.Same(first, Assert.Single(h.Providers()));

                h.StandIn.Seed("integrations.json", new[] { h.Integration("SELECT region FROM sales") });
                h.Tick();
                var second = Assert.Single(h.Providers());
                Assert.NotSame(first, second);

                // only the query config's url changes
                h.StandIn.Seed("integrations.json", new[] { h.Integration("SELECT region FROM sales", "sales-2") });
                h.Tick();
                Assert.NotSame(second, Assert.Single(h.Providers()));

                h.StandIn.Seed("integrations.json", new object[0]);
                h.Tick();
                Assert.Empty(h.Providers());
            }
        }

        [Fact]
        public void SyncNowCommand_RunsTheRenderedQueryThroughOdbc_AndUploadsTheZippedCsv()
        {
            using (var h = new Harness())
            {
                h.StandIn.Seed("integrations.json", new[] { h.Integration() });
                h.StandIn.Seed("render/7.json", new { rendered_query = "SELECT id, region, amount FROM sales WHERE amount &gt; 0 ORDER BY id" });
                h.StandIn.Seed("commands/1.json", new
                {
                    id = 101, action = "sync_now_query_for_integration", update_time = 1,
                    details = new { filebox_id = 41, tags = new object[0], data_query_config = new { query = "SELECT id, region, amount FROM sales", url = "" }, data_query_id = 7 }
                });

                h.Start();   // its first poll runs the command

                Assert.Equal("{\"status\":\"SUCCESS\",\"result\":null}", File.ReadAllText(h.StandIn.Received("command_results").Single()));
                Assert.True(Harness.WaitFor(() => h.Context.FilesDao.GetFileByKey("41")?.Status == SyncStatus.Completed));
                var upload = h.StandIn.Received("uploads").Single(f => f.EndsWith("_Sales.zip"));
                using (var zip = ZipFile.OpenRead(upload))
                using (var reader = new StreamReader(zip.Entries.Single().Open()))
                    Assert.Equal("\"id\",\"region\",\"amount\"\n\"1\",\"north\",\"10.5\"\n\"2\",\"south\",\"20.25\"\n", reader.ReadToEnd().Replace("\r\n", "\n"));
                var fields = JObject.Parse(File.ReadAllText(upload + ".fields.json"));
                Assert.Equal(("true", "7"), ((string)fields["is_integration_sync"], (string)fields["data_query_id"]));
            }
        }

        [Fact]
        public void TestConnectionCommand_TriesTheDriverAndRepliesSuccess()
        {
            using (var h = new Harness())
            {
                h.StandIn.Seed("commands/1.json", new
                {
                    id = 102, action = "test_connection_for_integration", update_time = 1,
                    details = new { cache_key = "ck-1", integration_data = new { id = 7, type = "ODBC", config = new { url = h.Source } } }
                });

                new SyncToAllCommands(h.Service()) { AppContext = h.Context }.Tick();

                Assert.Equal("{\"cacheKey\":\"ck-1\",\"results\":\"{\\\"status\\\":\\\"success\\\"}\"}", File.ReadAllText(h.StandIn.Received("test_connection").Single()));
                Assert.Contains("SUCCESS", File.ReadAllText(h.StandIn.Received("command_results").Single()));
            }
        }

        [Fact]
        public void TestConnection_BadConnection_RepliesTheError()
        {
            using (var h = new Harness())
            {
                var data = new TestConnectionData
                {
                    CacheKey = "ck-2",
                    DataQuery = new DataQuery { DataQueryId = 7, Type = "ODBC", DataQueryContent = new DataQueryContent { Url = "Driver=/nonexistent/libnoodbc.so;Database=x.db" } }
                };

                // Ended: one attempt, no waits between retries
                Assert.True(new SQLWatcher(null) { AppContext = h.Context, Ended = true }.TestConnection(data, h.Context));

                var reply = JObject.Parse(File.ReadAllText(h.StandIn.Received("test_connection").Single()));
                Assert.Equal("ck-2", (string)reply["cacheKey"]);
                Assert.Contains("libnoodbc.so", (string)JObject.Parse((string)reply["results"])["status"]);
            }
        }

        [Theory]
        [InlineData("SELECT id FROM nosuchtable", "nosuchtable")]   // the driver's error
        [InlineData(null, "error= ")]                                // no rendered query (the server answers 404)
        public void FailedRun_IsReported_AndTheRowSetBackToNotStarted(string rendered, string error)
        {
            using (var h = new Harness())
            {
                if (rendered != null) h.StandIn.Seed("render/7.json", new { rendered_query = rendered });
                var integration = JsonConvert.DeserializeObject<FileboxIntegration>(JsonConvert.SerializeObject(h.Integration()));

                new SQLWatcher(integration) { AppContext = h.Context, Ended = true }
                    .ForceRun(new CustomSyncObject { FileBoxId = 41, DataQueryId = 7, ForceRun = true });

                Assert.Equal(SyncStatus.NotStarted, h.Context.FilesDao.GetFileByKey("41").Status);
                var report = (string)JObject.Parse(File.ReadAllText(h.StandIn.Received("data_query_errors").Single()))["error"];
                Assert.StartsWith("Failed to export filebox=41 error=", report);
                Assert.Contains(error, report);
                Assert.Empty(h.StandIn.Received("uploads"));
            }
        }

        [Fact]
        public void DriverDiagnostics_FromAnIsolatedDriver_ReachTheServerLog()
        {
            using (var h = new Harness())
            {
                var data = new TestConnectionData { CacheKey = "ck-3", DataQuery = new DataQuery { DataQueryId = 7, Type = "Probe", DataQueryContent = new DataQueryContent { Url = "probe" } } };

                var r = new SQLWatcher(null) { AppContext = h.Context }.RunTestConnection(data);
                Assert.True(r.Success, r.Data);
                Assert.True(h.Context.LogsManager.Flush());   // what the log timer calls

                var log = JObject.Parse(File.ReadAllText(h.StandIn.Received("logs").Single()))["logs"].Single();
                Assert.Equal(("probe", "{\"domain\":\"Driver.Probe\"}"), ((string)log["action"], (string)log["text"]));
            }
        }
    }
}
