/*
 * Callback receiving the call context and the ribbon filter that was added.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FilterRibbonAdded(ICallContext args, IRibbonObject filter);
}
