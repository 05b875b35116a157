/*
 * Callback receiving the call context and a refresh trigger name.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileRefreshTriggerChanged(ICallContext context, string name);
}
