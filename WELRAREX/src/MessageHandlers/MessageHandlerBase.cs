/*
 * Common base for pipe message handlers: each subclass declares the message type it answers and
 * its reply type, and implements DoHandle. ReplyGeneric builds a reply, sets success and error
 * text, and sends it through AppContext.NotifyAPI, so AppContext must be assigned before any
 * handler runs.
 */
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace WELRAREX.MessageHandlers
{
    public abstract class MessageHandlerBase
    {
        public abstract NotifyMessageType NotifyMessageType { get; }
        public abstract NotifyMessageType NotifyMessageTypeReply { get; }
        public abstract bool DoHandle(string data, string Id, int pipeId);

        public IFileWatcherProvider FileWatcherProvider { get; set; }
        public IAppContext AppContext { get; set; }

        protected void ReplyGeneric(string data, NotifyMessageType replyMessage, string Id, bool success, int pipeId, string errorMsg = null)
        {
            LogHelper.Debug($"{nameof(ReplyGeneric)} {replyMessage}");
            var mesg = NotifyMessage.Create(Id, replyMessage, data);
            mesg.Update(success: success, errorMessage: errorMsg);
            AppContext.NotifyAPI.SendMessage(mesg, pipeId);
        }
    }
}
