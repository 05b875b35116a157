using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces
{
    /// <summary>
    /// Simple send message will try attempt to connect if currently disconnected.
    /// </summary>
    public interface INotifyAPI
    {
        /// <summary>
        /// Sending a message is not guranteed but the following might happen:
        /// 1. Not serializable or otherwise any harassment of the message - will not be sent
        /// 2. Message sent successfully - Pipe sever back results or timeout
        /// </summary>
        /// <param name="pipeId"> Send to specific pipe or to all, ie pipeid==-1 ==> send to all </param>
        /// <returns>Ok, fail, or Test Message timeout - meaning not sent</returns>
        bool SendMessage(NotifyMessage nm, int pipeId = -1);
    }
}
