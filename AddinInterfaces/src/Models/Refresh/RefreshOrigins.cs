/*
 * Names where a refresh started; each value equals its constant name.
 */
using Talvezo.DotNet.Models;

namespace AddinInterfaces.Models.Refresh
{
    public static class RefreshOrigins
    {       
        public const string RefreshButton = "RefreshButton";
        public const string RemovingFunction = "RemovingFunction";
        public const string DynamicRangeCreation = "DynamicRangeCreation";
    }
}
