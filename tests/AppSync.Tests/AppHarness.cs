using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using LormeVio;
using Newtonsoft.Json.Linq;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils.Pipes;
using WELRAREX;
using WELRAREX.FileWatchers;
using ZaldeNia;

namespace AppSync.Tests
{
    /// <summary>The backend stand-in (stubs/BackendServer) as its own process on a free loopback port.</summary>
    internal sealed class StandIn : IDisposable
    {
        public const string User = "app@example.com", Password = "pw";
        private readonly Process _process;
        public readonly string State = Temp.NewDir("backend");
        public readonly int Port;

        public StandIn()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackendServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port} \"{State}\" {User} {Password}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            _process.OutputDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            if (!Temp.WaitUntil(() => { try { new WebClient().DownloadString(Host + "/health"); return true; } catch (WebException) { return false; } }))
                throw new System.TimeoutException("backend stand-in did not start");
        }

        public string Host => "http://127.0.0.1:" + Port;

        /// <summary>Writes seed/&lt;name&gt; stamped a few seconds later than before, so the next poll hands it out.</summary>
        public void Seed(string name, JToken json)
        {
            var file = Path.Combine(State, "seed", name);
            var stamp = File.Exists(file) ? File.GetLastWriteTimeUtc(file).AddSeconds(2) : DateTime.UtcNow.AddSeconds(-10);
            File.WriteAllText(file, json.ToString());
            File.SetLastWriteTimeUtc(file, stamp);
        }

        public string[] Received(string kind)
        {
            var dir = Path.Combine(State, "received", kind);
            return Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
        }

        public void Dispose()
        {
            try { _process.Kill(); } catch (InvalidOperationException) { }
            _process.Dispose();
        }
    }

    /// <summary>ZaldeNia's application context, storing under a test folder instead of the user's.</summary>
    internal sealed class TestAppContext : ApplicationContext
    {
        private readonly string _dir = Temp.NewDir("app");
        public override string AppStoragePath => _dir;
    }

    /// <summary>
    /// DRFileSyncApp as its Main joins it (context, mappers, app file watcher, message handler, then
    /// Program.GetService), started as its start timer starts it, with an add-in's pipe client.
    /// </summary>
    internal sealed class App : IDisposable
    {
        public readonly TestAppContext Context = new TestAppContext();
        public readonly FileSystemEventsListenerApp Watcher;
        public readonly DRFileSyncService Service;
        private readonly PipeClient _pipe = new PipeClient { CloseOnThreadExit = true };
        private readonly ConcurrentQueue<NotifyMessage> _got = new ConcurrentQueue<NotifyMessage>();

        static App() => LogHelper.InitLogger("AppSync.Tests", Path.Combine(Path.GetTempPath(), "AppSync.Tests.log"));

        public App()
        {
            ContextBase.InitMappers();
            Watcher = new FileSystemEventsListenerApp { AppContext = Context };
            var handler = new MessagesHandler { Context = Context, FileWatcherProvider = Watcher };
            Context.MessageHandler = handler;
            handler.Init();
            var getService = typeof(ApplicationContext).Assembly.GetType("ZaldeNia.Program").GetMethod("GetService", BindingFlags.NonPublic | BindingFlags.Static);
            Service = (DRFileSyncService)getService.Invoke(null, new object[] { Context, Watcher });
            Service.DoStart(null);
            _pipe.OnData += json => _got.Enqueue(JsonUtils.Deserialize<NotifyMessage>(json));
            _pipe.Run(Context.PipeName);
            Temp.WaitUntil(() => _pipe.IsConnected);
        }

        /// <summary>What the add-in sends: its web session and host, no password.</summary>
        public NotifyMessage Login(StandIn backend, string session = StandIn.Password) =>
            Ask(NotifyMessageType.ReplyLogin, NotifyMessageType.ReplyLogin, JsonUtils.Serialize(new ConfigSettings
            {
                Host = backend.Host, UserName = StandIn.User, SessionId = session, CsrfToken = "csrf-1"
            }), 30000);

        public NotifyMessage Ask(NotifyMessageType type, NotifyMessageType reply, string data = null, int ms = 10000)
        {
            var id = Guid.NewGuid().ToString();
            _pipe.WriteString(JsonUtils.Serialize(NotifyMessage.Create(id, type, data)));
            return WaitFor(reply, m => m.Id == id, ms);
        }

        public NotifyMessage WaitFor(NotifyMessageType type, Func<NotifyMessage, bool> match, int ms = 10000)
        {
            NotifyMessage found = null;
            Temp.WaitUntil(() => (found = _got.FirstOrDefault(m => m.MessageType == type && match(m))) != null, ms);
            return found;
        }

        public void Dispose()
        {
            // what Enter (or the end of stdin) leads to in StartConsoleAppMode
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, null);
            _pipe.Stop();
            Context.ShutDown();
        }
    }

    internal static class Temp
    {
        public static string NewDir(string name) =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "appsync-" + name + "-" + Guid.NewGuid().ToString("N"))).FullName;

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
