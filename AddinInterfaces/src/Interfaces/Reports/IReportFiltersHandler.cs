/*
 * Declares asynchronous handling of a Filters model that returns a bool.
 */
using System.Threading.Tasks;
using Talvezo.DotNet.Models.Filters;

namespace AddinInterfaces.Interfaces.Reports
{
    public interface IReportFiltersHandler
    {
        Task<bool> HandleFilters(ICallContext context, Filters filters);
    }
}
