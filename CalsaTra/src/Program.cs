using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Talvezo.DotNet.Utils.Logging;
using WELRAREX;
using DRServiceUpdaterCommon;
using log4net;
using log4net.Config;
using SyncToAllServiceCommon;
using SyncInterfaces.Interfaces;

namespace CalsaTra
{
    //----------------------------------
    // Internal implementation of updater.
    //----------------------------------

    internal class Program
    {

        private static int Main(string[] args)
        {

            SyncToAllServiceContext sqlSyncContext = null;
            UpdaterServiceContext context = new UpdaterServiceContext();
            sqlSyncContext = new SyncToAllServiceContext();

            //Enforce a single instance of this app
            var mutex = new Mutex(true, context.AppLockMutex);

            // Waits zero time, so a second copy skips the whole body at once and returns 0.
            // Passing true to the constructor already requests ownership.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                // Register mappers
                ContextBase.InitMappers();

                // The storage folder has to exist before it becomes the working directory, or that
                // assignment throws.
                Directory.CreateDirectory(context.AppStoragePath);
                //Ensure the app is running from the right location       
                Environment.CurrentDirectory = context.AppStoragePath;

                // Create log file

                Directory.CreateDirectory(context.LogPath);
                var logFile = Path.Combine(context.LogPath, context.LogFileName);
                // Logging starts only after both folders exist, so any earlier failure goes
                // unlogged.
                LogHelper.InitLogger(context.ApplicationName, logFile, true);
                LogHelper.Info("Initializing updater under user: " + Environment.UserName);

                var runner = new UpdaterRunner(context, sqlSyncContext);
                // Note: this code flow and type is used to only explicitly define when the window will be initialized
                Application.Run(runner);
                // Errors from Stop are swallowed so the mutex below still gets released.
                try
                {
                    // Runs only once Application.Run has returned, meaning the message loop has
                    // ended.
                    runner.Stop();
                }
                catch
                {

                }
                //Release the Mutex
                mutex.ReleaseMutex();
            }
            return 0;
        }

    }
}
