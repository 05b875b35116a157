using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using BackendServer;
using LormeVio;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils.Pipes;
using VelnoFen;
using WELRAREX;
using WELRAREX.FileWatchers;

namespace FileSync.Tests
{
    /// <summary>
    /// The backend stand-in (stubs/BackendServer) served from the test process on a free loopback
    /// port. While FailUploads (FailLocations) is set, uploads (posted locations) get a 500 before
    /// reaching it. FilePolls counts the file polls it answers.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Dir = Temp.NewDir("backend");
        public readonly int Port = FreePort();
        public volatile bool FailUploads;
        public volatile bool FailLocations;
        public int UploadAttempts;
        public int LocationAttempts;
        public int FilePolls;

        public StandIn(string user = "sync", string password = "pw")
        {
            var backend = new Backend(Port, Dir, user, password);
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = _listener.GetContext(); } catch { return; }
                    if (c.Request.Url.AbsolutePath.Contains("sync_service_polling")) Interlocked.Increment(ref FilePolls);
                    var upload = c.Request.Url.AbsolutePath.Contains("sync_upload_version");
                    var locations = c.Request.HttpMethod == "POST" && c.Request.Url.AbsolutePath.EndsWith("api/documents/locations");
                    if (upload || locations)
                    {
                        Interlocked.Increment(ref upload ? ref UploadAttempts : ref LocationAttempts);
                        if (upload ? FailUploads : FailLocations)
                        {
                            c.Request.InputStream.CopyTo(Stream.Null);
                            c.Response.StatusCode = 500;
                            c.Response.Close();
                            continue;
                        }
                    }
                    ThreadPool.QueueUserWorkItem(_ => backend.Handle(c));
                }
            }) { IsBackground = true }.Start();
        }

        public string Host => $"http://127.0.0.1:{Port}";

        public void Seed(string name, string json)
        {
            var path = Path.Combine(Dir, "seed", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }

        /// <summary>What the stand-in kept under received/&lt;kind&gt;, oldest first.</summary>
        public List<string> Received(string kind)
        {
            var dir = Path.Combine(Dir, "received", kind);
            return Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
        }

        public string ReceivedText(string kind, string name) => File.ReadAllText(Path.Combine(Dir, "received", kind, name));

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
        private readonly string _pipe = "drsync-test-" + Guid.NewGuid().ToString("N");

        public TestContext(string dir) => _dir = dir;
        public override string AppStoragePath => _dir;
        public override string PipeName => _pipe;
    }

    /// <summary>
    /// The service as DRFileSync's Program joins it (context, mappers, file watcher, message handler,
    /// then Program.GetService), started the way the service's start timer starts it.
    /// </summary>
    internal sealed class SyncService : IDisposable
    {
        static SyncService() => InitLog();

        public static void InitLog() => LogHelper.InitLogger("FileSync.Tests", Path.Combine(Path.GetTempPath(), "FileSync.Tests.log"));

        public readonly TestContext Context;
        public readonly FileSystemEventsListenerService Watcher;
        public readonly DRFileSyncService Service;
        private bool _stopped;

        public SyncService(StandIn backend, string password = "pw")
        {
            Context = new TestContext(Temp.NewDir("service"));
            Context.CommitConfigFile(new ConfigSettings { Host = backend.Host, UserName = "sync", Password = password, AccountType = "enterprise" });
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
            Service = (DRFileSyncService)getService.Invoke(null, new object[] { Context, Watcher, new string[0] });
        }

        public bool Start() => Service.DoStart(null);

        public IDBFile Row(string path) => Context.FilesDao.GetFileByKey(path);

        /// <summary>What the service control manager (or mono-service on SIGTERM) calls.</summary>
        public void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, null);
        }

        public void Dispose()
        {
            Stop();
            Context.ShutDown();
        }
    }

    /// <summary>A client of the service's named pipe (TalvezoDotNetWinUtils ClientPipe), keeping every message it gets.</summary>
    internal sealed class PipeTalk : IDisposable
    {
        private readonly ClientPipe _pipe;
        public readonly ConcurrentQueue<NotifyMessage> Got = new ConcurrentQueue<NotifyMessage>();

        public PipeTalk(string name)
        {
            _pipe = new ClientPipe(".", name, p => p.StartStringReaderAsync());
            _pipe.DataReceived += (s, a) => Got.Enqueue(JsonUtils.Deserialize<NotifyMessage>(a.String));
            _pipe.Connect();
        }

        public void Send(NotifyMessageType type, string data = null, string id = null) =>
            _pipe.WriteString(JsonUtils.Serialize(NotifyMessage.Create(id ?? Guid.NewGuid().ToString(), type, data)));

        public NotifyMessage WaitFor(NotifyMessageType type, Func<NotifyMessage, bool> match = null, int ms = 10000)
        {
            NotifyMessage found = null;
            Temp.WaitUntil(() => (found = Got.FirstOrDefault(m => m.MessageType == type && (match == null || match(m)))) != null, ms);
            return found;
        }

        public NotifyMessage Ask(NotifyMessageType type, NotifyMessageType reply, string data = null, int ms = 10000)
        {
            var id = Guid.NewGuid().ToString();
            Send(type, data, id);
            return WaitFor(reply, m => m.Id == id, ms);
        }

        public void Dispose() => _pipe.Close();
    }

    internal static class Temp
    {
        /// <summary>Every folder a test makes lies under this one, deleted after each test.</summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "filesync-tests-" + Guid.NewGuid().ToString("N"));

        public static string NewDir(string name) =>
            Directory.CreateDirectory(Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"))).FullName;

        public static bool WaitUntil(Func<bool> condition, int ms = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
