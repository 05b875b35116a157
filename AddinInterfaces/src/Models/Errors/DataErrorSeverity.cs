/*
 * Severity levels; warning, declared last, has the highest value, 2.
 */
namespace AddinInterfaces.Models.Errors
{
    public enum DataErrorSeverity
    {
        info,
        error,
        warning
    }
}
