using SyncInterfaces.Interfaces;
using SyncToAllServiceCommon;
using VelnoFen;

namespace FileSyncAgent
{
    /// <summary>
    /// The agent's context: the file sync service's own (its pipe, settings file, folders, database
    /// and service names), so what the agent saves is what the service reads. The SQL sync service's
    /// context stands beside it for the "Sync Service" menu.
    /// </summary>
    public class AgentConfiguration : ServiceContext
    {
        /// <summary>
        /// Names the agent's log file, which sits beside the service's.
        /// </summary>
        public override string ApplicationName => "TalveZo Agent";

        public IAppContext SyncAllContext { get; } = new SyncToAllServiceContext();
    }
}
