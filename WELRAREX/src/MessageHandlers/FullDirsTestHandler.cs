/*
 * Handles a request to run a recursive test over a set of folder settings and sends the result
 * back on the pipe the request came from. DoHandle returns true at once, and the work runs on a
 * thread-pool task inside Retry.DoWithRetry. That task deserializes the folder list from the
 * request data, asks FileWatcherProvider for recursive errors and sends one reply tagged with the
 * request Id. If the test throws, the reply carries Success false and the logged error text, and
 * the attempt still returns true.
 */
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;

namespace WELRAREX.MessageHandlers
{

    public class FullDirsTestHandler : MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.DoFullTestFolders;
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.DoFullTestFoldersResult;

        /// <summary>
        /// Returning true only means the request was taken; the reply is sent later from the
        /// background task to pipeId.
        /// </summary>
        public override bool DoHandle(string data, string Id, int pipeId)
        {
            LogHelper.Info("DoFullTestFolders");
            Task.Run(() =>
            {
                LogHelper.Info("DoFullTestFolders-run task");
                Retry.DoWithRetry(() =>
                {
                    LogHelper.Info("DoFullTestFolders folders task");                    
                    var folders = JsonUtils.Deserialize<System.Collections.Generic.List<FolderSettings>>(data);
                    // The reply is created with null data before the try, so the catch block can
                    // still mark it failed and send it.
                    var notify = NotifyMessage.Create(Id, NotifyMessageTypeReply, null);
                    try
                    {
                        LogHelper.Info("Start full folder test");
                        var fullErrors = FileWatcherProvider.GetFoldersRecursiveErrors(folders);
                        notify.Data = fullErrors.Serialize();
                        LogHelper.Info("DoFullTestFolders-after check data=" + notify.Data);
                    }
                    catch (System.Exception ex)
                    {
                        notify.ErrorMessage = ex.LogExceptionError("Error testing full dirs");
                        notify.Success = false;
                    }

                    AppContext.NotifyAPI.SendMessage(notify, pipeId);
                    return true;
                }, DateUtils.Seconds2, 8);
            });

            return true;
        }
    }
}
