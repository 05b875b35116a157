/*
 * Declares per-object repair and removal, each returning Task<bool>, a listing filterable by
 * worksheet, the System.Type the handler reports, and an analytics label.
 */
using System.Collections.Generic;
using System.Threading.Tasks;


namespace AddinInterfaces.Interfaces.Repair
{
    public interface IRepairObjectsHandler
    {
        Task<bool> Repair(ICallContext context, IDetachedObject obj);
        Task<bool> Remove(ICallContext context, IDetachedObject obj);
        List<IDetachedObject> GetDetachedObjects(ICallContext context, string worksheet = null);
        System.Type GetDetachObjectType();
        string AnalyticsStr { get; }
    }
}
