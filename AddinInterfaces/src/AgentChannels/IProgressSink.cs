/*
 * Contract for posting intermediate progress payloads of any object type.
 */
namespace AddinInterfaces.AgentChannels
{
    public interface IProgressSink
    {
        void Post(object payload);
    }
}
