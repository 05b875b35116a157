/*
 * Callback receiving the call context and whether document loading succeeded.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileAfterLoadDocument(ICallContext context, bool success);
}
