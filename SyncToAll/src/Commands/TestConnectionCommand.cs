/*
 * Turns an incoming connection-test command into a call on the service controller. It follows the
 * same steps as the sync-now command: HTML-decode the arguments, deserialize them into
 * TestConnectionData, then call IServiceController.TestConnection only if parsing succeeded. A
 * parse failure is only logged. An exception that escapes the controller puts its message into the
 * result's Data, and the result itself always reports success.
 */
using System;
using System.Net;
using WELRAREX.CommandsLogic;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;
using SyncToAllServiceCommon.Models;

namespace SyncToAll.Commands
{
    public class TestConnectionCommand : CommandsBase
    {
        private IServiceController _serviceController;

        public TestConnectionCommand(IServiceController serviceController)
        {
            _serviceController = serviceController;
        }

        protected override MultiParamResult OnDoTask(string args)
        {
            LogHelper.Info("TestConnection service name=" + AppContext.ServiceName + " exe=" + AppContext.ServiceExeName +
                           " reg=" + InstallRegistryPath);
            // Created as a success; the outcome of the connection test is not carried back in this
            // result.
            var result = MultiParamResult.Create(true);
            try
            {
                TestConnectionData data = null;
                try
                {
                    // HTML-decoded before parsing, in the same way as the sync-now payload.
                    data = JsonUtils.Deserialize<TestConnectionData>(WebUtility.HtmlDecode(args));
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError("Error parsing details for TestConnection");
                }

                if (data != null)
                {
                    LogHelper.Info("TestConnection");
                    // The service's TestConnection catches its own tester errors, so the outer
                    // catch here only sees exceptions the controller lets escape.
                    _serviceController.TestConnection(data);
                }
            }
            catch (Exception ex)
            {
                result.Data = ex.Message;
                ex.LogExceptionError("TestConnection error");
            }

            return result;
        }
    }
}
