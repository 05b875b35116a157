/*
 * Lists detached objects, with worksheet defaulting to null; repairs or removes a given list
 * asynchronously; and accepts IRepairObjectsHandler registrations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces.Repair
{
    public interface IDetachedObjectsManager
    {
        List<IDetachedObject> GetDetachedObjects(ICallContext context, string worksheet = null);
        Task<bool> RepairDetachedObjects(ICallContext context, List<IDetachedObject> detachedObjects);
        Task<bool> RemoveDetachedObjects(ICallContext context, List<IDetachedObject> detachedObjects);
        void RegisterHandler(IRepairObjectsHandler handler);
    }
}
