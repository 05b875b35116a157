/*
 * Callback receiving the call context and the filter that was added or removed.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FilterAddedRemoved(ICallContext context, IFilter filter);
}
