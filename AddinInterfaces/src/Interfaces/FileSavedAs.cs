/*
 * Callback receiving the call context and the file name before renaming.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileSavedAs(ICallContext context, string prevFileName);
}
