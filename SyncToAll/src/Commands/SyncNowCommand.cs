/*
 * Turns an incoming "sync now" command into a forced sync request on the service controller.
 * OnDoTask HTML-decodes the argument string and deserializes it as JSON into SyncNowDetails. If
 * parsing works, it builds a CustomSyncObject and passes it to IServiceController.SyncNow. A parse
 * failure is only logged, so the command still reports success. An exception from the controller
 * call is logged, and its message is placed in the result's Data.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using WELRAREX.CommandsLogic;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;
using SyncToAllServiceCommon.Models;

namespace SyncToAll.Commands
{
    /// <summary>
    /// JSON shape of the command payload; each DataMember name maps a snake_case key onto the
    /// property below it.
    /// </summary>
    [DataContract]
    public class SyncNowDetails
    {
        [DataMember(Name = "filebox_id")]
        public int FileBoxId { get; set; }

        [DataMember(Name = "tags")]
        public TagsValues Tags { get; set; }

        /// <summary>
        /// Must be present whenever the payload parses, because OnDoTask reads DataQuery.Query; if
        /// it is missing, that read throws and the outer catch puts the message into result.Data.
        /// </summary>
        [DataMember(Name = "data_query_config")]
        public DataQueryContent DataQuery { get; set; }

        [DataMember(Name = "data_query_id")]
        public int DataQueryId { get; set; }
    }

    public class SyncNowCommand : CommandsBase
    {
        private IServiceController _serviceController;

        public SyncNowCommand(IServiceController serviceController)
        {
            _serviceController = serviceController;
        }

        protected override MultiParamResult OnDoTask(string args)
        {
            LogHelper.Info("SyncNowCommand service name=" + AppContext.ServiceName + " exe=" + AppContext.ServiceExeName +
                           " reg=" + InstallRegistryPath);
            // The result is created as a success and nothing here sets it to false; failures show
            // up only through Data.
            var result = MultiParamResult.Create(true);
            try
            {
                SyncNowDetails details = null;
                try
                {
                    // The whole argument is HTML-decoded first, so entities such as &quot; become
                    // real quotes before JSON parsing.
                    details = JsonUtils.Deserialize<SyncNowDetails>(WebUtility.HtmlDecode(args));
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError("Error parsing details for SyncNowCommand");
                }

                if (details != null)
                {
                    LogHelper.Info($"SyncNowCommand Sync now for filebox={details.FileBoxId}, dataquery={details.DataQueryId} data query={details.DataQuery.Query.HtmlDecode()}");

                    // ForceRun is always true here, and the query text is HTML-decoded a second
                    // time on its own, separately from the payload decode.
                    _serviceController.SyncNow(new CustomSyncObject
                    {
                        FileBoxId = details.FileBoxId,
                        Tags = details.Tags,
                        DataQueryId = details.DataQueryId,
                        Query = details.DataQuery.Query.HtmlDecode(),
                        ForceRun = true
                    });
                }
            }
            catch (Exception ex)
            {
                result.Data = ex.Message;
                ex.LogExceptionError("SyncNowCommand error");
            }

            return result;
        }
    }
}
