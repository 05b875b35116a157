/*
 * Table implementation choice; legacy, value 0, is the default.
 */
namespace AddinInterfaces.Models
{
    public enum TableVersion
    {
        legacy,
        newImpl
    }
}
