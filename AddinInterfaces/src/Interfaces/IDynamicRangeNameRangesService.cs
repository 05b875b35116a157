/*
 * Maintains named ranges for a dynamic range schema. Removal needs only the schema id, while add
 * and update take the full DynamicRangeSchema.
 */
using AddinInterfaces.Models.DynamicRanges;

namespace AddinInterfaces.Interfaces;

public interface IDynamicRangeNameRangesService
{
    void RemoveDynamicSchemaNameRanges(ICallContext context, int schemaId);
    void AddDynamicRangeNameRanges(ICallContext context, DynamicRangeSchema schema);
    void UpdateDynamicRangeNameRanges(ICallContext context, DynamicRangeSchema schema);
}
