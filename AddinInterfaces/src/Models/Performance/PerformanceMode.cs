/*
 * Internal, so only code in this assembly can use these modes.
 */
namespace AddinInterfaces.Models.Performance
{
    internal enum PerformanceMode
    {
        None,
        PriorApi,
        PostApi
    }
}
