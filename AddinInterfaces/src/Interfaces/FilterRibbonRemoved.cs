/*
 * Callback receiving the call context and the ribbon filter that was removed.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FilterRibbonRemoved(ICallContext args, IRibbonObject filter);
}
