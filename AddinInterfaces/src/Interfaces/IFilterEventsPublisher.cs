/*
 * Declares the raising side of filter events. Each Raise method takes the call context and the
 * ribbon object, filter or filter values involved. EnableFilterEvents is a settable switch exposed
 * alongside these methods.
 */
using AddinInterfaces.Models.Filters;

namespace AddinInterfaces.Interfaces
{
    public interface IFilterEventsPublisher
    {
        bool EnableFilterEvents { get; set; }
        void RaiseFilterRibbonCustomOrderChanged(ICallContext args, IRibbonObject filter, int? order);
        /// <summary>
        /// Passes the previous display name alongside the filter object.
        /// </summary>
        void RaiseFilterDisplayNameChanged(ICallContext args, IRibbonObject filter, string oldDisplayName);

        void RaiseFilterRibbonAdded(ICallContext args, IRibbonObject filter);
        void RaiseFilterRibbonRemoved(ICallContext args, IRibbonObject filter);
        void RaiseFilterAdded(ICallContext args, IFilter filter);
        void RaiseFilterRemoved(ICallContext args, IFilter filter);
        void RaiseFilterValuesChanged(ICallContext context, FilterValues values);
    }
}
