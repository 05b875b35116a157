/*
 * Checks the credentials by sending a login request over the service pipe. Everything else is
 * handled by ServiceTestBase, so on success Info holds the reply's Data.
 */
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.Pipes;
using SyncInterfaces.Models;

namespace EnvTest.Testers
{
    public class LoginTest : ServiceTestBase
    {
        public LoginTest()
        {
            Name = TestConstants.CREDENTIALS_TEST;
            Description = "Check if the credentials are valid.";
            DisplayName = "Credentials validation";
        }

        protected override NotifyMessageType SendNotifyMessage => NotifyMessageType.LoginRequest;
        protected override NotifyMessageType ReplyNotifyMessage => NotifyMessageType.LoginReply;
    }
}
