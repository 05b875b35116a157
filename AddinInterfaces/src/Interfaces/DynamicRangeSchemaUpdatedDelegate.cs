/*
 * Callback receiving call context, the updated dynamic range schema and the update arguments.
 */
using AddinInterfaces.Interfaces.Data;
using AddinInterfaces.Models.DynamicRanges;

namespace AddinInterfaces.Interfaces
{
    public delegate void DynamicRangeSchemaUpdatedDelegate(ICallContext context, DynamicRangeSchema schema, DynamicRangeSchemaUpdatedArgs args);
}
