/*
 * Contract for a command channel that is started and then stopped.
 */
namespace AddinInterfaces.AgentChannels
{
    public interface ICommandTransport
    {
        void Start();
        void Stop();
    }
}
