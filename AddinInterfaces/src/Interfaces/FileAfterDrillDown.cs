/*
 * Callback signature taking the call context, named for after a drill-down.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileAfterDrillDown(ICallContext context);
}
