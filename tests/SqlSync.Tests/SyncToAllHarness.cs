using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using BackendServer;
using Newtonsoft.Json;
using SQLSyncBL;
using SyncInterfaces.Models;
using SyncToAll;
using SyncToAllServiceCommon;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.SyncToAll.Drivers;

// Mono 6.8 crashes natively now and then when test classes start side by side.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SqlSync.Tests
{
    // The backend stand-in (stubs/BackendServer) on a free loopback port, its state in a temp folder.
    internal sealed class StandIn : IDisposable
    {
        public const string User = "sync@example.com", Password = "pw";
        private readonly HttpListener _listener = new HttpListener();
        public readonly string State = Harness.TempDir("state");
        public readonly int Port;

        public StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var backend = new Backend(Port, State, User, Password);
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(() =>
            {
                try { while (true) { var c = _listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => backend.Handle(c)); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Seed(string path, object json)
        {
            var file = Path.Combine(State, "seed", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, JsonConvert.SerializeObject(json));
        }

        public string[] Received(string folder)
        {
            var dir = Path.Combine(State, "received", folder);
            return Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public void Dispose() => _listener.Close();
    }

    // The SQL sync service's context in a temp folder instead of the install folder, with settings pointing at the stand-in.
    internal sealed class TestSyncToAllContext : SyncToAllServiceContext
    {
        static TestSyncToAllContext() => LogHelper.InitLogger("SqlSync.Tests", Path.GetTempPath());

        private readonly string _dir = Harness.TempDir("s2a");

        public TestSyncToAllContext(int port)
        {
            CommitConfigFile(new ConfigSettings { Host = "http://127.0.0.1:" + port, UserName = StandIn.User, Password = StandIn.Password });
            Init();
        }

        public override string AppStoragePath => _dir;
    }

    // A Drivers folder as the service ships it: the ODBC driver, and an outbox driver that its manifest isolates.
    internal static class TestDrivers
    {
        public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(TestDrivers).Assembly.CodeBase).LocalPath);
        public static readonly string Root = Make();
        public static NameValueCollection Off => new NameValueCollection { { SyncToAllDrivers.SignaturePolicyKey, "Off" } };

        public static void Copy(string folder, params string[] files)
        {
            Directory.CreateDirectory(folder);
            foreach (var f in files) File.Copy(Path.Combine(Bin, f), Path.Combine(folder, f), true);
        }

        private static string Make()
        {
            LogHelper.InitLogger("SqlSync.Tests", Path.GetTempPath());
            var root = Harness.TempDir("drivers");
            Copy(Path.Combine(root, "ODBC"), "Talvezo.SyncToAll.Drivers.Odbc.dll", "driver.json");
            Copy(Path.Combine(root, "Probe"), "SqlSync.Tests.dll", "Talvezo.SyncToAll.Drivers.dll", "Newtonsoft.Json.dll");
            File.WriteAllText(Path.Combine(root, "Probe", "driver.json"),
                "{\"type\":\"Probe\",\"assembly\":\"SqlSync.Tests.dll\",\"class\":\"SqlSync.Tests.ProbeDriver\",\"contract_major\":1,\"isolation\":\"appdomain\"}");
            return root;
        }
    }

    // An outbox driver for the loader to isolate: its connection test reports, through the run's diagnostics, the AppDomain it ran in.
    public sealed class ProbeDriver : IOutboxDriver
    {
        public string Type => "Probe";
        public DriverTarget Target => DriverTarget.Outbox;

        public TestConnectionResult TestConnection(DriverRunContext context, CancellationToken ct)
        {
            context.Diagnostics.Report("probe", "{\"domain\":\"" + AppDomain.CurrentDomain.FriendlyName + "\"}");
            return new TestConnectionResult { Success = true };
        }

        public void Run(DriverRunContext context, IOutboxSink sink, CancellationToken ct) => throw new NotSupportedException();
    }

    // One service as Program builds it, against its own stand-in and a SQLite ODBC source (table sales: 3 rows).
    internal sealed class Harness : IDisposable
    {
        public readonly StandIn StandIn = new StandIn();
        public readonly TestSyncToAllContext Context;
        public readonly string Source;
        private MidaLorToAllService _service;

        public Harness()
        {
            Context = new TestSyncToAllContext(StandIn.Port);
            Source = "Driver=/usr/lib/x86_64-linux-gnu/odbc/libsqlite3odbc.so;Database=" + Path.Combine(Context.WorkingDir, "sales.db");
            using (var connection = new OdbcConnection(Source))
            {
                connection.Open();
                foreach (var sql in new[] { "CREATE TABLE sales (id INTEGER, region TEXT, amount REAL)",
                    "INSERT INTO sales VALUES (1, 'north', 10.5), (2, 'south', 20.25), (3, 'east', 0)" })
                    using (var command = new OdbcCommand(sql, connection)) command.ExecuteNonQuery();
            }
            // DoStart's own Initialize then keeps this loader (the first call wins).
            SyncToAllDrivers.Initialize(TestDrivers.Root, TestDrivers.Off);
        }

        public static string TempDir(string prefix) =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"))).FullName;

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(100))
                if (condition()) return true;
            return condition();
        }

        // Filebox 41 "Sales", data query 7, on the ODBC connection to the source.
        public object Integration(string query = "SELECT id, region, amount FROM sales", string url = "") => new
        {
            id = 41, name = "Sales",
            data_query = new
            {
                id = 7, type = "sql", sync_interval = "60",
                config = new { query, url },
                connection = new { type = "ODBC", name = "Sales DB", is_sync_service = true, config = new { url = Source } }
            }
        };

        public MidaLorToAllService Service() => _service ?? (_service = (MidaLorToAllService)typeof(MidaLorToAllService).Assembly
            .GetType("SyncToAll.Program").GetMethod("GetService", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { Context, new string[0] }));

        public MidaLorToAllService Start()
        {
            Service().DoStart(null);
            return _service;
        }

        // What the 12 s poll timer calls.
        public void Tick() => Call("SyncTimerElapsed", null, null);

        public List<SQLSyncManager> Providers() =>
            new List<SQLSyncManager>((List<SQLSyncManager>)typeof(MidaLorToAllService).GetField("_spProviders", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_service));

        private void Call(string method, params object[] args) =>
            typeof(MidaLorToAllService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_service, args);

        public void Dispose()
        {
            if (_service != null) Call("OnStop");
            else SyncToAllDrivers.Shutdown();
            Context.ShutDown();
            StandIn.Dispose();
        }
    }
}
