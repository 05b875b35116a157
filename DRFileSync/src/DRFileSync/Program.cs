/*
 * Starts the file sync program. It builds one shared service context and gives it to a file-system
 * event listener, a message handler and the service objects. The message handler is stored on the
 * context before its Init runs. Next the working directory is switched to the install directory
 * from the registry, the log folder and logger are set up, and the composed service runs either in
 * console mode or under the Windows service host.
 */
using WELRAREX;
using WELRAREX.FileWatchers;
using LormeVio;
using log4net.Repository.Hierarchy;
using Microsoft.Win32;
using System;
using System.IO;
using System.ServiceProcess;
using Talvezo.DotNet.Utils.Logging;

namespace DRFileSync
{
	static class Program
	{
		#region Init
		/// <summary>
		/// Gives the service and its SyncManagerService view the same context and watcher, then
		/// registers the service as the context's control and notification API and the view as its
		/// reports API.
		/// </summary>
		private static DRFileSyncService GetService(SyncInterfaces.Interfaces.IAppContext context, SyncInterfaces.Interfaces.IFileWatcherProvider watcherProvider, string[] args)
		{
			var service = new DRFileSyncService { AppContext = context, FileWatcherProvider = watcherProvider };
			var serviceView = new VelnoFen.SyncManagerService
			{
				AppContext = context,
				FileWatcherProvider = watcherProvider
			};
			service.ServiceComponent = serviceView;
			service.AppContext.ServiceControlAPI = service;
			service.AppContext.NotifyAPI = service;
			service.AppContext.ReportsAPI = serviceView;
			return service;
		}
		#endregion Init
		#region Main


		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args)
		{
			var context = new VelnoFen.ServiceContext();
			ContextBase.InitMappers();

			// The server polling interval of 10000 ms is 10 seconds.
			var watcher = new FileSystemEventsListenerService()
			{
				AppContext = context,
				ServerPollingIntervalMilli = 10000,
				CommonOperations = new VelnoFen.CommonOperations { AppContext = context }
			};

			var msgHandler = new MessagesHandler() { Context = context, FileWatcherProvider = watcher };
			context.MessageHandler = msgHandler;
			msgHandler.Init();


			// Reads the InstallDir value, defaulting to an empty string; a blank or nonexistent
			// path leaves the current directory unchanged.
			var dir = (string)Registry.GetValue( context.RegPath , "InstallDir", "");
			if(!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir)) 
			{
				Environment.CurrentDirectory = dir;
			}

			// Runs after the directory change, so a relative LogPath resolves under the install
			// directory; the call does nothing if the folder already exists.
			Directory.CreateDirectory( context.LogPath );
			
			string logFile = Path.Combine( context.LogPath, context.LogFileName );
			LogHelper.InitLogger( context.ApplicationName, logFile, true );

			var service = GetService(context, watcher, args);
			// An interactive session runs the service as a console app; otherwise control passes
			// to the Service Control Manager.
			if (Environment.UserInteractive)
			{
				service.StartConsoleAppMode(args);
			}
			else
			{
				ServiceBase.Run(new ServiceBase[]
				{
					service
				});
			}
		} //Main

		#endregion Main
	} //class Program

} //namespace DRFileSync
