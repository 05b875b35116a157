/*
 * Where a schema comes from; None, value 0, is the default.
 */
namespace AddinInterfaces.Models.Widgets
{
    public enum SchemaSource
    {
        None,
        Widget,
        Table,
        Function
    }
}
