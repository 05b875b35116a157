/*
 * Callback receiving context, the ribbon filter and its previous nullable order.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FilterCustomOrderChanged(ICallContext args, IRibbonObject filter, int? prev);
}
