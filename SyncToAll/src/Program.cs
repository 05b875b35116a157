using WELRAREX;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Win32;
using SyncInterfaces.Interfaces;
using SyncToAllServiceCommon;
using System;
using System.IO;
using System.ServiceProcess;

namespace SyncToAll
{
    static class Program
    {
        private static MidaLorToAllService GetService(IAppContext context, string[] args)
        {
            LogHelper.Info("GetService");
            var service = new MidaLorToAllService { AppContext = context };
            var syncLogic = new SQLSyncBL.SQLSyncBL { AppContext = context };

            // The service takes both service-control and notify roles in the context, so commands
            // can reach it through AppContext.
            service.ServiceComponent = syncLogic;
            service.AppContext.ServiceControlAPI = service;
            service.AppContext.NotifyAPI = service;

            return service;
        }

        private static void Main(string[] args)
        {
            // Creating the AppContext
            var appContext = new SyncToAllServiceContext();
            ContextBase.InitMappers();

            // Falls back to an empty string when the value is missing, so the working directory is
            // changed only for an existing folder.
            string registryValue = (string)Registry.GetValue(appContext.RegPath, "InstallDir", "");

            // The service name and exe may be changed outside of the installer
            // Changes the folder to the same value in the registry as the exe
            if (!string.IsNullOrWhiteSpace(registryValue) && Directory.Exists(registryValue))
            {
                // Relative paths such as the log folder below resolve against the install folder,
                // so this has to run before logging is set up.
                Environment.CurrentDirectory = registryValue;
            }

            // Creates the logs folder
            Directory.CreateDirectory(appContext.LogPath);
            // Log file name
            string logFile = Path.Combine(appContext.LogPath, appContext.LogFileName);

            LogHelper.InitLogger(appContext.ApplicationName, logFile, true);
            LogHelper.Info("Initialize context....");
            appContext.Init();

            // Creates the MidaLorToAllService and copies the appContext
            MidaLorToAllService service = GetService(appContext, args);

            // Run interactively, it starts as a console application; otherwise it is handed to the
            // Service Control Manager.
            if (Environment.UserInteractive)
                service.StartConsoleAppMode(args);
            else
                ServiceBase.Run(new ServiceBase[] { service });
        }
    }
}
