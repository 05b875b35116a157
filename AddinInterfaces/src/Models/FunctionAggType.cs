/*
 * Aggregation kinds for a function; Sum is first, so it is the default.
 */
namespace AddinInterfaces.Models
{
    public enum FunctionAggType
    {
        Sum,
        Min,
        Max,
        Count,
        UniqueCount,
        UniqueValues,
        Average
    }
}
