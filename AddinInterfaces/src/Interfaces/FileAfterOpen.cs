/*
 * Callback signature taking the call context, named for after a file opens.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileAfterOpen(ICallContext context);
}
