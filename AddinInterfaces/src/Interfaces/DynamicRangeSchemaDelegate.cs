/*
 * Callback signature receiving the call context and one dynamic range schema.
 */
using AddinInterfaces.Models.DynamicRanges;

namespace AddinInterfaces.Interfaces
{
    public delegate void DynamicRangeSchemaDelegate(ICallContext context, DynamicRangeSchema schema);
}
