/*
 * Callback signature receiving the call context and a list of dynamic range schemas.
 */
using AddinInterfaces.Models.DynamicRanges;
using System.Collections.Generic;

namespace AddinInterfaces.Interfaces
{
    public delegate void DynamicRangeSchemasDelegate(ICallContext context, List<DynamicRangeSchema> schema);
}
