/*
 * Callback receiving the call context and the new connected state.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileConnectionChanged(ICallContext context, bool isConnected);
}
