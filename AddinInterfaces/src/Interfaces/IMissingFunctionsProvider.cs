/*
 * Declares one async lookup of missing widget items for a call context, returned as an enumerable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Interfaces
{
    public interface IMissingFunctionsProvider
    {
        /// <returns> Empty list if failed </returns>
        Task<IEnumerable<WidgetMissingItem>> GetMissingFunctions(ICallContext context);
    }
}
