/*
 * Callback signature taking the call context, named for after a file upload.
 */
namespace AddinInterfaces.Interfaces
{
    public delegate void FileAfterUpload(ICallContext context);
}
