/*
 * Answers a credentials test by attempting a login through FileWatcherProvider on a background
 * task and sending the outcome back to the requesting pipe. While AppContext.Urls is unavailable,
 * each attempt returns false so Retry.DoWithRetry can try again; DateUtils.Seconds2 and 10 are
 * passed as its wait and try count. Once Urls is set, one reply is sent. It either carries the
 * login result or is marked unsuccessful with the logged exception text.
 */
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;

namespace WELRAREX.MessageHandlers
{

    public class TestCredentials: MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.DoTestCredentials;
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.DoTestCredentialsResult;

        public override bool DoHandle(string data, string Id, int pipeId)
        {
            LogHelper.Info("Test Credentials");
            Task.Run(() =>
            {
                LogHelper.Info("Test Credentials->In task run");
                Retry.DoWithRetry(() =>
                {
                    LogHelper.Info("Start check credentials");
                    // The readiness check has its own try, so a null AppContext, which makes the
                    // property access throw, counts as not ready instead of escaping the retry
                    // loop.
                    try
                    {
                        if (AppContext.Urls == null)
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }

                    var notify = NotifyMessage.Create(Id, NotifyMessageTypeReply, null);
                    try
                    {
                        LogHelper.Info("Try to login from Test Credentials.");
                        var countResults = FileWatcherProvider.DoLogin(1);
                        LogHelper.Info("After try to login from Test Credentials.");
                        notify.Update(countResults);
                    }
                    catch (System.Exception ex)
                    {
                        notify.ErrorMessage = ex.LogExceptionError("Error testing credentials");
                        notify.Success = false;
                    }
                    
                    AppContext.NotifyAPI.SendMessage(notify, pipeId);
                    return true;
                }, DateUtils.Seconds2, 10);
            });

            return true;
        }
    }
}
