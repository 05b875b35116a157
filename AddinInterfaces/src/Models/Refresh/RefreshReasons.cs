/*
 * Reason strings for a refresh; NewDataAvailable carries the value RefreshTables.
 */
using Talvezo.DotNet.Models;

namespace AddinInterfaces.Models.Refresh
{
    public static class RefreshReasons
    {       
        public const string NewDataAvailable = "RefreshTables";
        public const string MissingValues = "MissingValues";
    }
}
