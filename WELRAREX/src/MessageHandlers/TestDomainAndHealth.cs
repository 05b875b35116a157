/*
 * Checks that the configured server answers its health URL and reports the outcome to the
 * requesting pipe. On a background task, each attempt waits until AppContext and its Urls are set;
 * returning false lets Retry.DoWithRetry try again, up to a count of 5. It then sends one GET with
 * compression disabled and blocks on its result. A successful reply carries the configured host in
 * ErrorMessage, and a failed one carries the status code, the health URL to open in a browser and
 * any transport error.
 */
using System;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using RestSharp;
using SyncInterfaces.Models;
using SyncInterfaces.Urls;
using RestUtils = Talvezo.DotNet.Utils.RestSharp.RestUtils;

namespace WELRAREX.MessageHandlers
{
    public class TestDomainAndHealth : MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.DoTestDomainAndHealth;
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.DoTestDomainAndHealthResult;

        public override bool DoHandle(string data, string Id, int pipeId)
        {
            LogHelper.Info("Test TestDomainAndHealth");
            Task.Run(() =>
            {
                LogHelper.Info("Test TestDomainAndHealth->In task run");
                Retry.DoWithRetry(() =>
                {
                    LogHelper.Info("Start check domain");
                    try
                    {
                        if (AppContext?.Urls == null)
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
                        LogHelper.Info("Start test domain " + this.AppContext.ConfigSettings.Host + " health " + this.AppContext.Urls.Health);
                        // Compression is turned off on the object returned by Clone, not on
                        // AppContext.RequestSettings itself.
                        var reqSettings = AppContext.RequestSettings.Clone();
                        reqSettings.AllowRestRequestCompression = false;
                        var rest = new RestRequestEx(AppContext.Urls.Health, Method.GET, reqSettings);
                        // Blocking on Result happens inside the Task.Run worker, so the caller of
                        // DoHandle is not held up; a request that throws is reported through the
                        // catch below.
                        var resp = AppContext.RestClient.ExecuteAsync(rest).Result;
                        notify.Success = resp.IsSuccessful();
                        LogHelper.Info(
                            $"End test domain success={notify.Success}, {resp.GetFullError()} content={resp.Content}");
                        var msg = !resp.ErrorMessage.IsNullOrWhiteSpace() ? "msg=" + resp.ErrorMessage.CutStringAndTrimIfNeeded(1024) : "";
                        // Example: a 503 with no ErrorMessage gives "code=ServiceUnavailable Check
                        // in browser: " followed by the Urls host and Health path; the cast to
                        // BaseUrls throws if Urls is another type, which the catch reports.
                        notify.ErrorMessage = notify.Success ? AppContext.ConfigSettings.Host : $"code={resp.StatusCode} Check in browser: {((BaseUrls)AppContext.Urls).Host}{AppContext.Urls.Health} {msg}";
                    }
                    catch (Exception ex)
                    {
                        notify.ErrorMessage = ex.LogExceptionError("Error testing domain and health");
                        notify.Success = false;
                    }


                    AppContext.NotifyAPI.SendMessage(notify, pipeId);
                    return true;
                }, DateUtils.Seconds2, 5);
            });

            return true;
        }
    }
}
