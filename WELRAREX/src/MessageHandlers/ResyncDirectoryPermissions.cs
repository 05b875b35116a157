using System.Linq;
using Talvezo.DotNet.Utils;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;

namespace WELRAREX.MessageHandlers
{
    /// <summary>
    /// Answers 020's ResyncDirectoryPermissions tester: checks every sync folder's access again
    /// now (exists, write probe), so the watcher's folder statuses are current (the config timer
    /// sends changed statuses to the server), and replies with the folders and their state.
    /// </summary>
    public class ResyncDirectoryPermissions : MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.ResyncDirectoryPermissions;
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.ReSyncDirectoryPermissionResult;

        public override bool DoHandle(string data, string Id, int pipeId)
        {
            LogHelper.Info("ResyncDirectoryPermissions");
            Task.Run(() =>
            {
                var notify = NotifyMessage.Create(Id, NotifyMessageTypeReply, null);
                try
                {
                    var folders = FileWatcherProvider.CheckPermissionsAndFolderOnline(true);
                    notify.Data = folders.ToList().Serialize();
                    LogHelper.Info("ResyncDirectoryPermissions-after check data=" + notify.Data);
                }
                catch (System.Exception ex)
                {
                    notify.ErrorMessage = ex.LogExceptionError("Error resyncing directory permissions");
                    notify.Success = false;
                }

                AppContext.NotifyAPI.SendMessage(notify, pipeId);
            });

            return true;
        }
    }
}
