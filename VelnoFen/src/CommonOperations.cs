/*
 * Logs this sync client in to the server and stores the permissions the server returns. DoLogin
 * serialises the machine keys, version, host name and device type from AppContext into a JSON
 * body, posts it to the login URL through the shared RestClient, and on success copies the
 * response's permissions list into ConfigSettings.UserPermissions. Each attempt runs inside a
 * retry helper. StartOperations and EndOperations set the _ended flag that the helper's last
 * predicate reads. The outcome is reported through a MultiParamResult: Data holds error text after
 * a failed response and is null after success.
 */
using System;
using System.Collections.Generic;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.WinUtils;
using WELRAREX;
using RestSharp;
using SyncInterfaces;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using RequestRetry = Talvezo.DotNet.Utils.Retry;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace VelnoFen
{
    /// <summary>
    /// Maps the "permissions" array of the login response body.
    /// </summary>
    [DataContract]
    public class PermissionsWrap
    {
        [DataMember(Name = "permissions")]
        public List<string> permissions { get; set; }
    }

    public class CommonOperations : ICommonOperations
    {
        public IAppContext AppContext { get; set; }

        public void EndOperations()
        {
            _ended = true;
        }

        private bool _ended;

        public void StartOperations()
        {
            _ended = false;
        }

        /// <summary>
        /// When every attempt fails, the returned result holds whatever the last attempt left in
        /// it; an attempt that throws does not touch it.
        /// </summary>
        public MultiParamResult DoLogin(int retries)
        {
            var res = new MultiParamResult();

            // Limits the "Invalid credentials" server log entry to one per DoLogin call, however
            // many attempts fail.
            bool firstLogin = true;

            // The helper gets the attempt lambda, a DateUtils.Seconds5 delay, the retry count, and
            // a predicate that is false once EndOperations has run or when exactly one attempt was
            // asked for.
            if (!RequestRetry.DoWithRetry(
                    () =>
                    {
                        try
                        {
                            var request = new RestRequest(AppContext.Urls.Login, Method.POST);
                            request.AddParameter(GeneralUtils.APPLICATION_JSON,
                                new JavaScriptSerializer().Serialize(
                                    new
                                    {
                                        MachineKey = AppContext.MachineKey,
                                        MachineKeyOld = AppContext.MachineKeyOld,
                                        AppVersion = AppContext.Version,
                                        DeviceName = AppContext.HostName,
                                        DeviceType = AppContext.DeviceType,
                                        Settings = "{\"sync_service\":true}",
                                        Data = "{}"
                                    }), ParameterType.RequestBody);

                            var response = AppContext.RestClient.Execute(request);
                            if (!response.HttpIsNonEmptySuccess())
                            {
                                // A 403 keeps both status and body in Data; other failures use
                                // GetFullError, with an empty string when that is null.
                                if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                                {
                                    res.Data = string.Format("message={0} error={1}", response.StatusCode, response.Content);
                                }
                                else
                                {
                                    res.Data = response.GetFullError() ?? "";
                                }
                                res.Success = false;

                                LogHelper.Warn("Error in DoLogin code=" + res.Data);

                                if (firstLogin)
                                {
                                    AppContext.LogsManager.Add(new ServerLog()
                                    {
                                        action = ServerLogs.ERROR_LOG,
                                        text =
                                            "Invalid credentials for Sync user " +
                                            res.Data
                                    });
                                    firstLogin = false;
                                }

                                // False marks this attempt as failed for the retry helper.
                                return false;
                            }

                            // A body that cannot be parsed is only logged, and the login still
                            // counts as successful; a null result leaves the stored permissions
                            // unchanged.
                            try
                            {
                                var obj = JsonUtils.Deserialize<PermissionsWrap>(response.Content);

                                if (obj != null)
                                {
                                    AppContext.ConfigSettings.UserPermissions = obj.permissions;
                                }
                            }
                            catch (Exception ex)
                            {
                                ExceptionUtils.LogExceptionWarn(ex, "TryAgain: Error Parsing JSON content.", null, true);
                            }
                            
                            // Clears error text left by an earlier failed attempt in the same
                            // call.
                            res.Data = null;
                            res.Success = true;
                            return true;

                        }
                        catch (Exception x)
                        {
                            // Exceptions such as network errors are logged and end the attempt
                            // with false, leaving res as it was.
                            ExceptionUtils.LogExceptionWarn(x, "TryAgain: Error DoLogin", null, true);
                        }

                        return false;
                    }, DateUtils.Seconds5, retries,
                    (idx) => { return !_ended && retries != 1; }))
            {

                // The caller still receives res, so it must check Success.
                LogHelper.Error("Error DoLogin -> function failed.");
            }

            return res;
        }

        
    }
}
