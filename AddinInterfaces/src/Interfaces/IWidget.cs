/*
 * Describes a widget by its schema id and schema name, its index and its key.
 */
namespace AddinInterfaces.Interfaces
{
    public interface IWidget
    {
        int SchemaId { get; }
        int Index { get; }
        string Key { get; }
        string SchemaName { get; }
    }
}
