using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using StringUtils = Talvezo.DotNet.Utils.Extensions.StringUtils;
using RegistryUtils = Talvezo.DotNet.WinUtils.RegistryUtils;
using System;
using System.Threading.Tasks;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Date;

namespace WELRAREX.CommandsLogic
{
    /// <summary>
    /// Base for remote commands; subclasses implement OnDoTask, and Start runs it on a worker
    /// thread with a timeout.
    /// </summary>
    public abstract class CommandsBase : IUpdateCommand
    {
        public virtual int TimeoutMilli { get; set; } = DateUtils.MillisecondsInMinute;

        protected abstract MultiParamResult OnDoTask(string args);
        public CommandData CommandData { get; set; }
        public string InstallRegistryPath { get; set; }
        public IAppContext AppContext { get; set; }

        protected bool DeleteLocalSqLiteFile()
        {
            string installDir = RegistryUtils.Read3264ValueAsString(RegistryUtils.RegistryHiveExtended.LocalMachine, AppContext.RegPathSyncApp, "InstallDir");
            // Without an install directory there is no path to delete, so the command reports
            // failure instead of deleting a relative path.
            if (installDir.IsNullOrWhiteSpace())
            {
                LogHelper.Error(MultiParamResult.Create(false, "DeleteLocalDB can not read directory from registry " + InstallRegistryPath).Data);
                return false;
            }
            var path = System.IO.Path.Combine(installDir, AppContext.LocalDBDir, AppContext.LocalDBFileName);
            LogHelper.Info("Deleting local db file " + path);
            return FilesUtils.SafeDeleteFile(path, 10);
        }

        protected bool RunApp()
        {
            string installDir = RegistryUtils.Read3264ValueAsString(RegistryUtils.RegistryHiveExtended.LocalMachine, AppContext.RegPathSyncApp, "InstallDir");

            // If the registry read returns nothing, the exe name is combined on its own and the
            // start attempt depends on the working directory.
            var fulPath = System.IO.Path.Combine(installDir, AppContext.UIAppExeName);

            LogHelper.Info("Trying to start the app " + fulPath);
            bool result = fulPath.RunProcess("", true, false);
            LogHelper.Info($"Process result {result}");
            return result;
        }

        protected MultiParamResult StartService()
        {
            if (ProcessUtils.StartService(AppContext.ServiceName, 10))
            {
                return MultiParamResult.Create(true, null);
            }

            var res = MultiParamResult.Create(false, "Failed to start the service " + AppContext.ServiceName);
            LogHelper.Error(res.Data);
            return res;
        }

        protected MultiParamResult StopService()
        {
            if (ProcessUtils.StopService(AppContext.ServiceName, 10, AppContext.ServiceExeName))
            {
                return MultiParamResult.Create(true, null);
            }

            var res = MultiParamResult.Create(false, "Can not stop the service " + AppContext.ServiceName);
            LogHelper.Error(res.Data);
            return res;
        }

        public MultiParamResult Start(string args)
        {
            MultiParamResult result = new MultiParamResult();

            try
            {
                var task = Task.Run(() => OnDoTask(args));
                // Wait returns false on timeout; the command then reports failure instead of
                // blocking on Result until OnDoTask finishes.
                if (!task.Wait(this.TimeoutMilli))
                {
                    return MultiParamResult.Create(false, "Command timed out after " + this.TimeoutMilli + " ms");
                }
                // A fault in OnDoTask surfaces here as an AggregateException, so the reported
                // message is the wrapper's text, not the inner one.
                result = task.Result;
                return result;
            }
            catch (Exception ex)
            {
                result.Data = ex.Message;
                result.Success = false;
            }

            return result;
        }
    }
}
