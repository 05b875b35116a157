/*
 * Reasons a function call is rejected; None, value 0, is the default.
 */
namespace AddinInterfaces.Models.Functions
{
    public enum FunctionCallError
    {
        None,
        PlaceholderNotReplaced,
        DateRequired,
        InvalidDate,
        MultipleDates,
        RangeNotSupportedInWindow
    }
}
