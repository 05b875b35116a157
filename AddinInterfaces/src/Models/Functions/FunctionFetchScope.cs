/*
 * Partial or full-refresh fetch scope; Partial is the default.
 */
namespace AddinInterfaces.Models.Functions
{
    public enum FunctionFetchScope
    {
        Partial,
        FullRefresh
    }
}
