using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Whether other processes hold a workbook open.
    /// </summary>
    public enum AgentPresenceState
    {
        /// <summary>
        /// Unknown is the default value, so an uninitialised state never reads as Solo.
        /// </summary>
        Unknown = 0,
        Solo = 1,
        OthersPresent = 2
    }
}
