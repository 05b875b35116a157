/*
 * Answers a TestUploadDownload request by running the upload and download test on a background
 * task. It sends a TestUploadDownloadReply carrying the request's Id back over the same pipe.
 * DoHandle returns true at once, before the test finishes.
 */
using System;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;
using System.Threading.Tasks;
using AddinInterfaces.Models;
using WELRAREX.FileWatchers;

namespace WELRAREX.MessageHandlers
{
    public class UploadDownloadTest : MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.TestUploadDownload;
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.TestUploadDownloadReply;
        public override bool DoHandle(string data, string Id, int pipeId)
        {
            LogHelper.Info("Test TestDownloadUpload");
            Task.Run(() =>
            {
                LogHelper.Info("Test TestDownloadUpload->In task run");
                Retry.DoWithRetry(() =>
                {
                    // A fresh reply is built on each attempt, so a retry does not carry fields
                    // left from an earlier one.
                    var message = SyncInterfaces.Models.NotifyMessage.Create(
                                                            Id,
                                                            NotifyMessageTypeReply);
                    try
                    {
                        LogHelper.Info("Try test download upload.");
                        var res = FileWatcherProvider.DoTestDownloadUpload(5);
                        LogHelper.Info("After test download upload");
                        message.Success = res.Success;
                        if (message.Success)
                        {
                            message.Data = res.Data;
                        }
                        else
                        {
                            message.ErrorMessage = res.Data;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the test becomes a failed reply carrying its message,
                        // and the action still returns true. Such an exception therefore never
                        // reaches Retry.
                        ExceptionUtils.LogExceptionError(ex, "Error test upload/download");
                        message.Update(false, ex.Message);
                    }

                    AppContext.NotifyAPI.SendMessage(message, pipeId);
                    return true;
                },
                DateUtils.Seconds2,10);
            });
            return true;
        }
    }
}
