/*
 * Callback receiving context, the ribbon filter and its former display name.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FilterDisplayNameChanged(ICallContext args, IRibbonObject filter, string oldDisplayName);
}
