using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SqlSync.Tests
{
    // Starts azurite-blob (npm package azurite, a real Azure Storage emulator) on a free loopback port and
    // stops it again. Not installed means the test fails.
    public sealed class Azurite : IDisposable
    {
        // Azurite's well-known development account.
        public const string Account = "devstoreaccount1";
        private const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        private const string Version = "2020-08-04";

        private readonly Process _process;
        private readonly string _location = Path.Combine(Path.GetTempPath(), "azurite-" + Guid.NewGuid().ToString("N"));

        public Azurite()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Directory.CreateDirectory(_location);
            _process = Process.Start(new ProcessStartInfo("azurite-blob",
                "--blobHost 127.0.0.1 --blobPort " + Port + " --location " + _location + " --silent --disableTelemetry")
            { UseShellExecute = false });
            for (var deadline = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
            {
                try { using (var client = new TcpClient("127.0.0.1", Port)) break; }
                catch (SocketException) when (DateTime.UtcNow < deadline && !_process.HasExited) { }
            }
        }

        public int Port { get; }

        public string ContainerUrl(string container) { return "http://127.0.0.1:" + Port + "/" + Account + "/" + container; }

        public void CreateContainer(string container)
        {
            Send("PUT", ContainerUrl(container) + "?restype=container&" + AccountSas());
        }

        public string Read(string container, string blob)
        {
            using (var client = new WebClient())
                return Encoding.UTF8.GetString(client.DownloadData(ContainerUrl(container) + "/" + blob + "?" + ContainerSas(container, "r", DateTime.UtcNow.AddHours(1))));
        }

        // A service SAS on one container, signed with the development account's key.
        public static string ContainerSas(string container, string permissions, DateTime expiry)
        {
            var se = expiry.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            var toSign = string.Join("\n", permissions, "", se, "/blob/" + Account + "/" + container, "", "", "", Version, "c", "", "", "", "", "", "");
            return "sv=" + Version + "&sr=c&sp=" + permissions + "&se=" + se + "&sig=" + Uri.EscapeDataString(Sign(toSign));
        }

        private static string AccountSas()
        {
            var se = DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            var toSign = string.Join("\n", Account, "rwdlac", "b", "sco", "", se, "", "", Version, "");
            return "sv=" + Version + "&ss=b&srt=sco&sp=rwdlac&se=" + se + "&sig=" + Uri.EscapeDataString(Sign(toSign));
        }

        private static string Sign(string text)
        {
            using (var hmac = new HMACSHA256(Convert.FromBase64String(Key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        private static void Send(string method, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentLength = 0;
            request.Headers["x-ms-version"] = Version;
            using (request.GetResponse()) { }
        }

        public void Dispose()
        {
            try { if (!_process.HasExited) { _process.Kill(); _process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            _process.Dispose();
            try { Directory.Delete(_location, true); } catch (IOException) { }
        }
    }
}
