/*
 * Declares running the unified filter logic asynchronously for a call context.
 */
using System.Threading.Tasks;
namespace AddinInterfaces.Interfaces.UnifiedFilters
{
    public interface IUnifiedFiltersHandler
    {
        Task ExecuteUnifiedFilterLogic(ICallContext context);
    }
}
