/*
 * Refresh options that default to a refresh-button origin and to adding missing functions.
 */
namespace AddinInterfaces.Models.Refresh
{
    public class RefreshContextParams
    {
        public string RefreshOrigin { get; set; } = "RefreshButton";

        public bool AddMissingFunctions { get; set; } = true;
    }
}
