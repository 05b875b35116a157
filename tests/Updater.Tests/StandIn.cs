using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Updater.Tests
{
    /// <summary>
    /// The backend stand-in (stubs/BackendServer) run as its own process on a free loopback port,
    /// with a fresh state folder.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        public const string User = "upd@example.com", Password = "pw";
        private readonly Process _process;

        public StandIn()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            State = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upd-backend-" + Guid.NewGuid().ToString("N"))).FullName;
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackendServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port} \"{State}\" {User} {Password}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    new WebClient().DownloadString(Host + "/health");
                    return;
                }
                catch (WebException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("backend stand-in did not start");
        }

        public int Port { get; }
        public string State { get; }
        public string Host => "http://127.0.0.1:" + Port;

        public void SeedCommand(int id, string action, string details)
        {
            Directory.CreateDirectory(Path.Combine(State, "seed", "commands"));
            File.WriteAllText(Path.Combine(State, "seed", "commands", id + ".json"),
                new JObject { ["id"] = id, ["action"] = action, ["details"] = details, ["update_time"] = 0 }.ToString());
        }

        public bool Handed(int id) => File.Exists(Path.Combine(State, "seed", "commands", "handed", id + ".json"));

        /// <summary>The body the updater PUT to /api/badge/commands/{id}, or null.</summary>
        public JObject Result(int id)
        {
            var file = Path.Combine(State, "received", "command_results", id + ".json");
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        public string SeedFile(string name, string text)
        {
            Directory.CreateDirectory(Path.Combine(State, "seed", "files"));
            var file = Path.Combine(State, "seed", "files", name);
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }
}
