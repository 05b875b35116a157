using WELRAREX;
using WELRAREX.FileWatchers;
using LormeVio;
using System.IO;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Logging;

namespace ZaldeNia
{
    static class Program
    {
        /// <summary>
        /// Joins the app-mode sync manager to the pipe host, as DRFileSync's Program joins the
        /// service's: the host is the context's control and notify API, the sync manager its
        /// reports API.
        /// </summary>
        private static DRFileSyncService GetService(IAppContext context, IFileWatcherProvider watcherProvider)
        {
            var syncManager = new SyncManagerApp { AppContext = context, FileWatcherProvider = watcherProvider };
            var service = new DRFileSyncService { AppContext = context, FileWatcherProvider = watcherProvider, ServiceComponent = syncManager };
            context.ServiceControlAPI = service;
            context.NotifyAPI = service;
            context.ReportsAPI = syncManager;
            return service;
        }

        /// <summary>
        /// Starts with no settings and serves its pipe; the add-in's login message (ReplyLogin)
        /// brings the settings and restarts the sync with them. Runs until Enter (or the end of
        /// stdin), or a CloseApp message.
        /// </summary>
        static void Main(string[] args)
        {
            var context = new ApplicationContext();
            ContextBase.InitMappers();

            var watcher = new FileSystemEventsListenerApp { AppContext = context };
            var msgHandler = new MessagesHandler { Context = context, FileWatcherProvider = watcher };
            context.MessageHandler = msgHandler;
            msgHandler.Init();

            Directory.CreateDirectory(context.LogPath);
            LogHelper.InitLogger(context.ApplicationName, Path.Combine(context.LogPath, context.LogFileName), true);

            GetService(context, watcher).StartConsoleAppMode(args);
        }
    }
}
