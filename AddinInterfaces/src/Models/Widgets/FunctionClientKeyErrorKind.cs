/*
 * Splits function key errors into query errors and server errors.
 */
namespace AddinInterfaces.Models.Widgets
{
    public enum FunctionClientKeyErrorKind
    {
        QueryError,

        ServerError
    }
}
