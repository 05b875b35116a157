/*
 * Exposes before-change and after-change events with a schemas delegate, and a before-fill event
 * with a data delegate.
 */
using AddinInterfaces.Models.DynamicRanges;

namespace AddinInterfaces.Interfaces;

public interface IDynamicRangeEventsSubscriber
{
    event DynamicRangeSchemasDelegate BeforeDataChange;
    event DynamicRangeSchemasDelegate AfterDataChange;
    event DynamicRangeDataDelegate BeforeDataFill;
}
