/*
 * Contract for showing info, warning and error messages. All three return a bool and take optional
 * cancel, button caption and title arguments, which default to false or null.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IAlertsManager
    {
        IResourceManager ResourceManager { get; set; }
        bool InfoMessage(string msg, bool useCancel = false, string okButtonCaption = null, string cancelButtonCaption = null, string title = null);

        bool WarnMessage(string msg, bool useCancel = false, string okButtonCaption = null, string cancelButtonCaption = null, string title = null);

        bool ErrorMessage(string msg, bool useCancel = false, string okButtonCaption = null, string cancelButtonCaption = null, string title = null);
        bool AllowShowErrorsToTheUser { get; set; }
    }
}
