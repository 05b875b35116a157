/*
 * Declares raising the repair-completed notification as an awaitable call.
 */
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces.Repair
{
    public interface IDetachedObjectsEventsPublisher
    {
        Task RaiseRepairCompleted(ICallContext context);
    }
}
