using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using BackendServer;
using EnvTest;
using LormeVio;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Logging;
using VelnoFen;
using WELRAREX;
using WELRAREX.FileWatchers;

namespace EnvTests.Tests
{
    /// <summary>The backend stand-in (stubs/BackendServer) served from the test process on a free loopback port.</summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Dir = Temp.NewDir("backend");
        public readonly int Port = FreePort();

        public StandIn()
        {
            var backend = new Backend(Port, Dir, "sync", "pw");
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = _listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => backend.Handle(c));
                }
            }) { IsBackground = true }.Start();
        }

        public string Host => $"http://127.0.0.1:{Port}";

        public void Seed(string name, string content)
        {
            var path = Path.Combine(Dir, "seed", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        public List<string> Received(string kind)
        {
            var dir = Path.Combine(Dir, "received", kind);
            return Directory.Exists(dir) ? Directory.GetFiles(dir).ToList() : new List<string>();
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();
    }

    /// <summary>The file sync service's context in its own working folder, with its own pipe name.</summary>
    internal class TestContext : ServiceContext
    {
        private readonly string _dir;
        private readonly string _pipe = "drsync-envtest-" + Guid.NewGuid().ToString("N");

        public TestContext(string dir) => _dir = dir;
        public override string AppStoragePath => _dir;
        public override string PipeName => _pipe;
    }

    /// <summary>
    /// The service as DRFileSync's Program joins it (context, mappers, file watcher, message handler,
    /// then Program.GetService), started as the service's start timer starts it, stopped as the SCM stops it.
    /// </summary>
    internal sealed class SyncService : IDisposable
    {
        static SyncService() => LogHelper.InitLogger("EnvTests.Tests", Path.Combine(Path.GetTempPath(), "EnvTests.Tests.log"));

        public readonly TestContext Context;
        public readonly FileSystemEventsListenerService Watcher;
        private readonly DRFileSyncService _service;

        public SyncService(StandIn backend)
        {
            Context = new TestContext(Temp.NewDir("service"));
            Context.CommitConfigFile(new ConfigSettings { Host = backend.Host, UserName = "sync", Password = "pw" });
            ContextBase.InitMappers();
            Watcher = new FileSystemEventsListenerService
            {
                AppContext = Context,
                ServerPollingIntervalMilli = 10000,
                CommonOperations = new CommonOperations { AppContext = Context }
            };
            var handler = new MessagesHandler { Context = Context, FileWatcherProvider = Watcher };
            Context.MessageHandler = handler;
            handler.Init();
            var getService = typeof(DRFileSyncService).Assembly.GetType("DRFileSync.Program").GetMethod("GetService", BindingFlags.NonPublic | BindingFlags.Static);
            _service = (DRFileSyncService)getService.Invoke(null, new object[] { Context, Watcher, new string[0] });
            if (!_service.DoStart(null)) throw new InvalidOperationException("the service did not start");
        }

        public void Dispose()
        {
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_service, null);
            Context.ShutDown();
        }
    }

    /// <summary>One TestManager run, with what its events reported, in order.</summary>
    internal sealed class Run
    {
        public readonly TestManager Manager;
        public readonly List<string> Events = new List<string>();
        public IList<IEnvTest> Completed;

        public Run(IAppContext context, params string[] tests)
        {
            Manager = new TestManager { Context = context, TestsToRun = tests.ToList() };
            Manager.OnBeforeTest = t => Events.Add("before " + t.Name);
            Manager.OnTestResult = (t, e) => Events.Add("result " + t.Name);
            Manager.OnAllTestsCompleted = list => Completed = list;
            Manager.Init();
        }

        public IEnvTest this[string name] => Manager.Testers.Single(t => t.Name == name);

        /// <summary>Runs the tests and checks the events came in order: before and result for each, then all-completed.</summary>
        public Run Go()
        {
            Manager.DoTests().Wait();
            var names = Manager.Testers.Select(t => t.Name).ToList();
            if (!Events.SequenceEqual(names.SelectMany(n => new[] { "before " + n, "result " + n }))
                || Completed == null || !Completed.Select(t => t.Name).SequenceEqual(names))
                throw new InvalidOperationException("events out of order: " + string.Join(", ", Events));
            return this;
        }
    }

    internal static class Temp
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "envtests-" + Guid.NewGuid().ToString("N"));

        public static string NewDir(string name) =>
            Directory.CreateDirectory(Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"))).FullName;
    }
}
