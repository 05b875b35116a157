/*
 * Callback signature taking the call context, named for after a file load.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileAfterLoad(ICallContext context);
}
