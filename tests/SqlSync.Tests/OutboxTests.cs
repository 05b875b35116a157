using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvezo.SyncToAll.Drivers;
using Talvezo.SyncToAll.Drivers.Outbox;
using Xunit;

namespace SqlSync.Tests
{
    // The outbox writer against blob storage: azurite, through a container SAS of the shape the outbox parses.
    public class OutboxTests
    {
        private const string SigningKey = "k3y-for-the-outbox-tests_0123456789abcdef";
        private const string Run = "run-0001";

        private sealed class Logs : IDriverDiagnostics
        {
            public readonly List<string> Lines = new List<string>();
            public void Report(string action, string json) { }
            public void Log(DriverLogLevel level, string message) { lock (Lines) Lines.Add(level + " " + message); }
        }

        private static OutboxSas Sas(string query)
        {
            return OutboxSas.Read(new JObject
            {
                { "outbox_sas", "https://" + Azurite.Account + ".blob.core.windows.net/outbox?" + query },
                { "outbox_sas_per_run", true },
            });
        }

        private static string Hmac(string line)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SigningKey)))
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(line)).Select(b => b.ToString("x2")));
        }

        private static OutboxRequest Request()
        {
            return new OutboxRequest { Run = Run, DataQueryId = 7, From = "20240101", To = "20240131", Body = new JObject { { "object", "orders" } } };
        }

        [Fact]
        public void Writer_PutsRequestPagesErrorAndPointerWithTheirMacs()
        {
            using (var azurite = new Azurite())
            {
                azurite.CreateContainer("outbox");
                var sas = Sas(Azurite.ContainerSas("outbox", "cw", DateTime.UtcNow.AddHours(1)));
                var logs = new Logs();
                // A small block size sends the page as staged blocks and a block list.
                var files = new HttpBlobFiles(azurite.ContainerUrl("outbox"), sas.Query, null, logs.Log, blockSize: 1024);
                var writer = new OutboxWriter(sas, SigningKey, files, null, logs, null);
                var request = Request();
                var canonical = request.Body.ToString(Formatting.None);
                var page = new string('x', 2500);

                writer.WriteRequest(request, canonical);
                writer.Put(OutboxWriter.RunPath(Run, "1_1.json"), Encoding.UTF8.GetBytes(page));
                writer.WriteError(request, "query failed with " + sas.Query);

                var written = JObject.Parse(azurite.Read("outbox", Run + "/request.json"));
                Assert.Equal(7, (int)written["data_query_id"]);
                Assert.Equal(Hmac(Run + "/request.json\n7\n20240101\n20240131\n" + canonical), (string)written["mac"]);
                Assert.Equal(page, azurite.Read("outbox", Run + "/1_1.json"));
                Assert.Equal(Hmac(Run + "/error\nquery failed with ***") + " query failed with ***", azurite.Read("outbox", Run + "/error.json"));
                var pointer = JObject.Parse(azurite.Read("outbox", "latest/7_20240101_20240131.json"));
                Assert.Equal(Run, (string)pointer["run"]);
                Assert.Equal(Hmac("latest/7_20240101_20240131\n" + Run), (string)pointer["mac"]);
                Assert.Contains("Diagnostic wrote " + Run + "/request.json", logs.Lines.First(l => l.Contains("request.json")));
            }
        }

        [Fact]
        public void Writer_RefusedSasFailsAt403WithTheSignatureMasked()
        {
            using (var azurite = new Azurite())
            {
                azurite.CreateContainer("outbox");
                // Signed for another container, so azurite refuses it.
                var sas = Sas(Azurite.ContainerSas("other", "cw", DateTime.UtcNow.AddHours(1)));
                var logs = new Logs();
                var files = new HttpBlobFiles(azurite.ContainerUrl("outbox"), sas.Query, null, logs.Log);
                var writer = new OutboxWriter(sas, SigningKey, files, null, logs, null);

                var error = Assert.Throws<BlobPutException>(() => writer.WriteRequest(Request(), "{}"));

                Assert.Equal(403, error.Status);
                Assert.Contains("the outbox SAS was refused", error.Message);
                var logged = logs.Lines.Single(l => l.StartsWith("Error "));
                Assert.Contains("request.json", logged);
                Assert.DoesNotContain(sas.Query.Substring(sas.Query.IndexOf("sig=") + 4), logged);
            }
        }

        [Theory]
        [InlineData(null, "outbox_sas is missing")]
        [InlineData("http://devstoreaccount1.blob.core.windows.net/outbox?sr=c&sp=cw&se=2030-01-01&sig=x", "must be a container SAS URL")]
        [InlineData("https://devstoreaccount1.blob.core.windows.net/outbox?sr=c&sp=rcw&se=2030-01-01&sig=x", "must be a container SAS URL")]
        [InlineData("https://devstoreaccount1.blob.core.windows.net/outbox?sr=c&sp=cw&sig=x", "must be a container SAS URL")]
        public void Sas_RefusesWhatIsNotAWriteOnlyContainerSas(string value, string message)
        {
            var config = new JObject { { "outbox_sas", value } };

            var error = Assert.Throws<OutboxConfigException>(() => OutboxSas.Read(config, "orders"));

            Assert.StartsWith("orders: ", error.Message);
            Assert.Contains(message, error.Message);
        }
    }
}
