/*
 * Contract for raising dynamic-range events around a data refresh and before a data fill. The
 * refresh events take a List of DynamicRangeSchema, while the fill event takes the schemas
 * collection, the new data and DynamicRangeArgs.
 */
using System.Collections.Generic;
using AddinInterfaces.Interfaces.Data;
using AddinInterfaces.Models.DynamicRanges;

namespace AddinInterfaces.Interfaces;

public interface IDynamicRangeEventsPublisher
{
    void RaiseBeforeDynamicRangeDataRefresh(ICallContext context, List<DynamicRangeSchema> schemas);
    void RaiseAfterDynamicRangeDataRefresh(ICallContext context, List<DynamicRangeSchema> schemas);
    void RaiseBeforeDynamicRangeDataFill(ICallContext context, DynamicRangesSchemas schemas, DynamicRangesData newDatas, DynamicRangeArgs args);
}
