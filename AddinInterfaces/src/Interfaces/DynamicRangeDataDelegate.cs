/*
 * Callback receiving call context, dynamic range schemas, the range data and its arguments.
 */
using AddinInterfaces.Interfaces.Data;
using AddinInterfaces.Models.DynamicRanges;

namespace AddinInterfaces.Interfaces
{
    public delegate void DynamicRangeDataDelegate(ICallContext context, DynamicRangesSchemas schema, DynamicRangesData data, DynamicRangeArgs args);
}
