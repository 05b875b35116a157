/*
 * Four actions with implicit values 0 to 3; DoNothing is the default value.
 */
namespace Talvezo.DotNet.Models.DynamicRanges
{
    public enum SuppressZeroAction
    {
        DoNothing,
        SuppressZeros,
        SetDataNotAvailable,
        SuppressZerosExceptFirstCell
    }
}
