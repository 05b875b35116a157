/*
 * Callback receiving the call context and the filter's changed values.
 */
using AddinInterfaces.Models.Filters;

namespace AddinInterfaces.Interfaces
{
    public delegate void FilterValuesChanged(ICallContext context, FilterValues values);
}
