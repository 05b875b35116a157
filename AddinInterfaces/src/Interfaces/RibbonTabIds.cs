/*
 * Holds the ribbon tab id string that IUIContext.ActivateTab expects.
 */
namespace AddinInterfaces.Interfaces
{
    public static class RibbonTabIds
    {
        public const string TalveZoTabId = "tab_talvezo_1";
    }
}
