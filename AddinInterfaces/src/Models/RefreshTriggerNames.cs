/*
 * Holds the shared prefix string for refresh trigger names.
 */
namespace AddinInterfaces.Models
{
    public static class RefreshTriggerNames
    {
        public static string TriggerRefreshPrefix = "DR_REFRESH_TRG_";
    }
}
