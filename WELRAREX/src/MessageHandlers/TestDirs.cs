/*
 * Answers a folder-permission test on a background task. Each retry attempt first calls
 * AreFoldersReady to check that Urls, the provider and a non-empty folder list exist. If not, it
 * returns false so Retry.DoWithRetry can try again, with DateUtils.Seconds2 and 8 passed as wait
 * and try count. When ready, it calls CheckPermissionsAndFolderOnline, serializes the returned
 * folders as a JSON list into the reply and sends it to the requesting pipe. An exception yields a
 * reply with Success false and the logged error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;

namespace WELRAREX.MessageHandlers
{
    public class TestDirs : MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.DoTestFolders;
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.DoTestFoldersResult;

        public override bool DoHandle(string data, string Id, int pipeId)
        {
            LogHelper.Info("DoTestFolders");
            Task.Run(() =>
            {
                LogHelper.Info("DoTestFolders-run task");
                Retry.DoWithRetry(() =>
                {
                    LogHelper.Info("Start test folders task");
                    if (!AreFoldersReady())
                    {
                        return false;
                    }
                    
                    var notify = NotifyMessage.Create(Id, NotifyMessageTypeReply, null);
                    try
                    {
                        LogHelper.Info("Start check permissions");
                        var folders = FileWatcherProvider.CheckPermissionsAndFolderOnline(true);
                        // ToList materializes the returned sequence, so a concrete list is
                        // serialized into the reply data.
                        notify.Data = folders.ToList().Serialize();
                        LogHelper.Info("DoTestFolders-after check data=" + notify.Data);
                    }
                    catch (System.Exception ex)
                    {
                        notify.ErrorMessage = ex.LogExceptionError("Error checking permissions");
                        notify.Success = false;
                    }

                    AppContext.NotifyAPI.SendMessage(notify, pipeId);
                    return true;
                }, DateUtils.Seconds2, 8);
            });

            return true;
        }

        private bool AreFoldersReady()
        {
            try
            {
                if (AppContext.Urls == null)
                {
                    return false;
                }

                if (FileWatcherProvider == null || FileWatcherProvider.Folders == null)
                {
                    return false;
                }

                // Locks on the Folders collection itself, so the count is read while other code
                // holding the same lock cannot change it; the lock is released before the
                // permission check runs.
                lock (FileWatcherProvider.Folders)
                {
                    if (FileWatcherProvider.Folders.Count == 0)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception while probing, such as from a null AppContext, is treated as not
                // ready.
                return false;
            }
            
            return true;

        }
    }
}
