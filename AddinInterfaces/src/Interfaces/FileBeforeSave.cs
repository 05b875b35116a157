/*
 * Callback signature taking the call context, named for before a file save.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileBeforeSave(ICallContext context);
}
