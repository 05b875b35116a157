using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.Pipes;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Extensions;

namespace EnvTest.Testers
{
    /// <summary>
    /// Asks the service over the pipe for server status; pass or fail comes from the base reply
    /// check.
    /// </summary>
    public class DomainCheck : ServiceTestBase
    {
        public DomainCheck()
        {
            // Name is the key TestManager matches against TestsToRun.
            Name = TestConstants.SERVER_HEALTH_TEST;
            Description = "Checks for Talvezo Server health availability";
            DisplayName = "Server Health Test";
        }

        protected override NotifyMessageType SendNotifyMessage => NotifyMessageType.DomainStatusRequest;
        protected override NotifyMessageType ReplyNotifyMessage => NotifyMessageType.DomainStatusReply;

        /// <summary>
        /// The service's reply carries the host it checked in ErrorMessage on success (Data is
        /// empty), so that is what the result reports.
        /// </summary>
        protected override EnvTestResult AfterGotData()
        {
            var result = base.AfterGotData();
            if (result.Success)
            {
                result.Info = _result.ErrorMessage;
            }
            return result;
        }
    }
}
