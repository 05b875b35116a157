using SyncInterfaces.Models;

namespace FileSyncAgent
{
    /// <summary>
    /// What a screen uses to send a message to the sync service over the agent's pipe (AgentForm
    /// holds the pipe).
    /// </summary>
    public interface IPipeMessage
    {
        void SendMessage(NotifyMessage msg);
    }
}
