/*
 * Possible outcomes of adding or removing a roll-forward range.
 */
namespace AddinInterfaces.Interfaces
{
    public enum AddRemoveRollForwardRangeResult
    {
        Added = 0,
        Removed = 1,
        NeedToSelectSingleColumn = 2,
        AlreadyExists = 3,
        Failed = 4
    }
}
