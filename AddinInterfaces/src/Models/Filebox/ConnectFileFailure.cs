/*
 * Outcomes of connecting a file; None, value 0, is the default.
 */
namespace AddinInterfaces.Models.Filebox
{
    public enum ConnectFileFailure
    {
        None,
        NoFileOpen,
        NoLocalFile,
        SaveFailed,
        UploadRejected,
        Failed
    }
}
