/*
 * Callback signature taking the call context, named for before a drill-down.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileBeforeDrillDown(ICallContext context);
}
