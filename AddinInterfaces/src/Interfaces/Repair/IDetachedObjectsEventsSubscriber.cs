/*
 * Declares the repair-completed event, whose handlers take an ICallContext and return a Task.
 */
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces.Repair
{
    public delegate Task DetachedObjectsRepairCompleted(ICallContext context);
    public interface IDetachedObjectsEventsSubscriber
    {
        event DetachedObjectsRepairCompleted RepairCompleted;
    }
}
