using System.Net.NetworkInformation;

using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;

namespace WELRAREX.MessageHandlers
{
    public class TestService : MessageHandlerBase
    {
        public override NotifyMessageType NotifyMessageType => NotifyMessageType.DoTestService;
        /// <summary>
        /// The reply uses the same message type as the request.
        /// </summary>
        public override NotifyMessageType NotifyMessageTypeReply => NotifyMessageType.DoTestService;

        public override bool DoHandle(string data, string Id, int pipeId)
        {
            // Replies right away and synchronously; this only shows that the service is running.
            ReplyGeneric("I am ok", NotifyMessageType, Id, true, pipeId);
            return true;
        }
    }
}
