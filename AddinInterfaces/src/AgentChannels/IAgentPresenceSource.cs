/*
 * Contract for reporting, by workbook full name, whether other processes hold it open.
 */
namespace AddinInterfaces.AgentChannels
{
    public interface IAgentPresenceSource
    {
        AgentPresenceResult GetPresence(string workbookFullName);
    }
}
