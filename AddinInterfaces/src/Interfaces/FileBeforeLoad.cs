/*
 * Callback signature taking the call context, named for before a file load.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileBeforeLoad(ICallContext context);
}
