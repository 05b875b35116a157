/*
 * Separates data errors from structure errors; dataError is the default zero.
 */
namespace AddinInterfaces.Models.Errors
{
    public enum DataErrorSource
    {
        dataError,
        structureError
    }
}
