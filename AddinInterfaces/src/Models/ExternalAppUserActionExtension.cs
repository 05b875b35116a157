/*
 * Treats a widget action as valid only when it is non-null and its ContextId is above zero.
 */
namespace AddinInterfaces.Models
{
    public static class ExternalAppUserActionExtension
    {
        public static bool IsValidContext(this WidgetExternalInfo userAction)
        {
            return userAction != null && userAction.ContextId > 0;
        }
    }
}
