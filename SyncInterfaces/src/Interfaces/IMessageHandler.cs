using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces
{
    /// <summary>
    /// Handles messages arriving over the pipe and sends replies back.
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// Executed from the pipe server for each message the pipe serves.
        /// </summary>
        /// <param name="str">Full message</param>
        /// <param name="pipeIndex">Message is from: default: DT client else UI client</param>
        bool OnMessage(string str, int pipeIndex);

        /// <summary>
        /// Sending a message is not guranteed but the following might happen during testing:
        /// 1. Not serializable or otherwise any harassment of the message - will not be sent
        /// 2. Message sent successfully - Pipe sever back results or timeout
        /// </summary>
        /// <returns>Ok, fail, or Test Message timeout - meaning not sent</returns>
        bool SendMessage(NotifyMessage nm);

        /// <summary>
        /// Raised after a message has been handled, so other components can react to it.
        /// </summary>
        event AfterMessage AfterMessageHandler;
    }
}
