/*
 * Describes a detached object, where it sits, and whether its action is Clone or Remove, with a
 * Select hook.
 */
namespace AddinInterfaces.Interfaces.Repair
{
    public enum RepairAction
    {
        Clone,
        Remove
    }
    public interface IDetachedObject
    {
        string ObjectType { get; }
        string Name { get; }
        int Id { get; }
        string WorksheetName { get; }
        string Address { get;}
        string Description { get; }
        RepairAction Action { get; }

        void Select();
    }
}
