using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LormeVio.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLSyncBL;
using SyncInterfaces.Models;
using SyncToAllServiceCommon.Models;
using Talvezo.SyncToAll.Drivers;
using Talvezo.SyncToAll.Drivers.Outbox;
using Xunit;

namespace SqlSync.Tests
{
    // Outbox runs through the service (SyncNow / SQLWatcher, the SAS minted at the stand-in, the driver in its own
    // AppDomain, OutboxRun, TalvezoSyncToAllDriversOutbox's sink) into azurite, which the driver setting OutboxBlobEndpoint points at.
    [Collection("SyncToAll service")]
    public class OutboxRunTests
    {
        private const string Key = "k3y-for-the-outbox-run-tests_0123456789";
        private const string Spec = "{\"script\":\"export\",\"params\":{\"Month\":\"202401\"},\"from\":\"20240101\",\"to\":\"20240131\"}";

        private static readonly string Shipped = Path.GetFullPath(Path.Combine(TestDrivers.Bin, "..", "..", "..", "..", "..", "SyncToAll", "bin",
            new DirectoryInfo(TestDrivers.Bin).Parent.Name, "net48", "Drivers", "FilesOnPrem"));

        private static string Hmac(string line, string content = "")
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Key)))
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(line + content)).Select(b => b.ToString("x2")));
        }

        // Drivers/FilesOnPrem as SyncToAll's build ships it, with an administrator's profile.json, and SAPOnPrem (PagesDriver).
        private static string Drivers(string profile)
        {
            var root = Harness.TempDir("drivers");
            var files = Directory.CreateDirectory(Path.Combine(root, "FilesOnPrem")).FullName;
            foreach (var f in Directory.GetFiles(Shipped)) File.Copy(f, Path.Combine(files, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(files, "profile.json"), profile);
            TestDrivers.Copy(Path.Combine(root, "SAPOnPrem"), "SqlSync.Tests.dll", "Talvezo.SyncToAll.Drivers.dll", "Talvezo.SyncToAll.Drivers.Outbox.dll", "Newtonsoft.Json.dll");
            File.WriteAllText(Path.Combine(root, "SAPOnPrem", "driver.json"),
                "{\"type\":\"SAPOnPrem\",\"assembly\":\"SqlSync.Tests.dll\",\"class\":\"SqlSync.Tests.PagesDriver\",\"contract_major\":1,\"isolation\":\"appdomain\"}");
            return root;
        }

        private static string Profile(string exe, bool enabled = true) =>
            "{\"enabled\":" + (enabled ? "true" : "false") + ",\"scripts\":{\"export\":{\"exe\":" + JsonConvert.ToString(exe)
            + ",\"args\":[\"--month\",\"{Month}\"],\"params\":{\"Month\":{\"type\":\"date\",\"format\":\"yyyyMM\"}},\"timeout_seconds\":30}}}";

        // The service's driver loader over that folder, with the setting that sends the outbox to azurite; the stand-in
        // mints a write-only SAS of the outbox container for filebox 41 / data query 7 on the given connection type.
        private static Harness Service(Azurite azurite, string type, string profile)
        {
            var h = new Harness();
            SyncToAllDrivers.Shutdown();
            SyncToAllDrivers.Initialize(Drivers(profile), new NameValueCollection(TestDrivers.Off)
                { { OutboxSink.BlobEndpointKey, "http://127.0.0.1:" + azurite.Port + "/" + Azurite.Account } });
            azurite.CreateContainer("outbox");
            h.StandIn.Seed("render/7.json", new { rendered_query = Spec });
            File.WriteAllText(Path.Combine(h.StandIn.State, "seed", "outbox_sas.txt"),
                "https://" + Azurite.Account + ".blob.core.windows.net/outbox?" + Azurite.ContainerSas("outbox", "cw", DateTime.UtcNow.AddHours(1)));
            h.StandIn.Seed("integrations.json", new[] { new
            {
                id = 41, name = "Sales",
                data_query = new
                {
                    id = 7, type = "sql", sync_interval = "60", config = new { query = Spec, url = "" },
                    connection = new { type, name = "Outbox", is_sync_service = true, config = new { url = "", outbox_signing_key = Key } }
                }
            } });
            return h;
        }

        [Fact]
        public void SyncNow_OutboxRun_WritesRequestPageFileAndPointerWithTheirMacs_AndUploadsTheManifest()
        {
            using (var azurite = new Azurite())
            using (var h = Service(azurite, "SAPOnPrem", Profile(@"C:\Tools\export.exe")))
            {
                h.StandIn.Seed("commands/1.json", new
                {
                    id = 101, action = "sync_now_query_for_integration", update_time = 1,
                    details = new { filebox_id = 41, tags = new object[0], data_query_config = new { query = Spec, url = "" }, data_query_id = 7 }
                });

                h.Start();

                Assert.Equal("{\"status\":\"SUCCESS\",\"result\":null}", File.ReadAllText(h.StandIn.Received("command_results").Single()));
                Assert.True(Harness.WaitFor(() => h.Context.FilesDao.GetFileByKey("41")?.Status == SyncStatus.Completed));
                Assert.Equal("{\"data_query_id\":7}", File.ReadAllText(h.StandIn.Received("outbox_sas").Single()));
                var request = JObject.Parse(azurite.Read("outbox", "run-0001/request.json"));
                Assert.Equal(Spec, request["body"].ToString(Formatting.None));
                Assert.Equal(Hmac("run-0001/request.json\n7\n20240101\n20240131\n" + Spec), (string)request["mac"]);
                Assert.Equal(PagesDriver.Page, azurite.Read("outbox", "run-0001/1_1.json"));
                Assert.Equal(PagesDriver.File, azurite.Read("outbox", "run-0001/file_1"));
                var pointer = JObject.Parse(azurite.Read("outbox", "latest/7_20240101_20240131.json"));
                Assert.Equal(("run-0001", Hmac("latest/7_20240101_20240131\nrun-0001")), ((string)pointer["run"], (string)pointer["mac"]));
                using (var zip = ZipFile.OpenRead(h.StandIn.Received("uploads").Single(f => f.EndsWith("_Sales.zip"))))
                using (var reader = new StreamReader(zip.Entries.Single().Open()))
                    Assert.Equal("blob,bytes,mac\nrun-0001/1_1.json,10," + Hmac("run-0001/1_1.json\n", PagesDriver.Page)
                        + "\nrun-0001/file_1,8," + Hmac("run-0001/file_1\n", PagesDriver.File) + "\n", reader.ReadToEnd());
            }
        }

        [Fact]
        public void FilesOnPrem_ScriptThatCannotStart_WritesItsErrorBlob_AndTheRunIsReported()
        {
            using (var azurite = new Azurite())
            using (var h = Service(azurite, "FilesOnPrem", Profile(@"C:\no-such-folder-" + Guid.NewGuid().ToString("N") + @"\export.exe")))
            {
                var integration = JsonConvert.DeserializeObject<FileboxIntegration[]>(File.ReadAllText(Path.Combine(h.StandIn.State, "seed", "integrations.json")))[0];

                new SQLWatcher(integration) { AppContext = h.Context, Ended = true }
                    .ForceRun(new CustomSyncObject { FileBoxId = 41, DataQueryId = 7, ForceRun = true });

                var run = (string)JObject.Parse(azurite.Read("outbox", "latest/7_20240101_20240131.json"))["run"];
                Assert.Equal(Spec, JObject.Parse(azurite.Read("outbox", run + "/request.json"))["body"].ToString(Formatting.None));
                var error = azurite.Read("outbox", run + "/error.json");
                var message = error.Substring(error.IndexOf(' ') + 1);
                Assert.StartsWith("script export could not start: ", message);
                Assert.Equal(Hmac(run + "/error\n" + message) + " " + message, error);
                Assert.Contains("error=script export could not start", File.ReadAllText(h.StandIn.Received("data_query_errors").Single()));
                Assert.Equal(SyncStatus.NotStarted, h.Context.FilesDao.GetFileByKey("41").Status);
                Assert.Empty(h.StandIn.Received("uploads"));
            }
        }

        // Refused before the run begins, so nothing reaches the outbox (its SAS here points nowhere).
        [Theory]
        [InlineData(true, "{\"script\":\"import\",\"from\":\"20240101\",\"to\":\"20240131\"}", Key, "the spec's script must name one of profile.json's scripts")]
        [InlineData(true, "{\"script\":\"export\",\"params\":{\"Month\":\"2024-01\"},\"from\":\"20240101\",\"to\":\"20240131\"}", Key, "parameter Month must be a date as yyyyMM")]
        [InlineData(false, Spec, Key, "files driver: turned off in profile.json")]
        [InlineData(true, Spec, "short", "Sales: outbox_signing_key must be at least 32 characters")]
        public void FilesOnPrem_RefusesASpecOrProfileBeforeWriting(bool enabled, string spec, string key, string message)
        {
            using (var loader = new DriverLoader(Drivers(Profile(@"C:\Tools\export.exe", enabled)), new AuthenticodeVerifier(), false))
            {
                var driver = (IOutboxRunner)loader.Get("FilesOnPrem", out var error);
                Assert.Null(error);
                var config = new JObject { { "outbox_sas", "https://" + Azurite.Account + ".blob.core.windows.net/outbox?sv=2020-08-04&sr=c&sp=cw&se=2030-01-01&sig=x" }, { "outbox_signing_key", key } };

                var outcome = driver.RunOutbox(new DriverRunContext { DataQueryId = 7, DataQueryName = "Sales", RenderedQuery = spec, ConnectionConfigJson = config.ToString() }, null);

                Assert.False(outcome.Completed);
                Assert.Contains(message, outcome.Message);
            }
        }
    }

    // An outbox driver under the SAPOnPrem type (the platform mints a SAS for outbox types only; no SAP driver is in
    // the repo): it hands out TalvezoSyncToAllDriversOutbox's sink and writes the rendered spec as its request, one page and one file.
    public sealed class PagesDriver : IOutboxDriver, IOutboxSinkFactory
    {
        public const string Page = "[{\"id\":1}]", File = "a,b\n1,2\n";
        public string Type => "SAPOnPrem";
        public DriverTarget Target => DriverTarget.Outbox;
        public IOutboxSink CreateSink(DriverRunContext context, Action<string> uploadManifestCsv) => new OutboxSink(context, uploadManifestCsv);
        public TestConnectionResult TestConnection(DriverRunContext context, CancellationToken ct) => new TestConnectionResult { Success = true };

        public void Run(DriverRunContext context, IOutboxSink sink, CancellationToken ct)
        {
            sink.Begin(new OutboxRequest { Run = "run-0001", DataQueryId = context.DataQueryId, From = "20240101", To = "20240131", Body = JObject.Parse(context.RenderedQuery) });
            sink.WritePage(1, 1, Encoding.UTF8.GetBytes(Page));
            ((IOutboxFileSink)sink).WriteFile(new MemoryStream(Encoding.UTF8.GetBytes(File)));
            sink.Complete(1, 1);
        }
    }
}
