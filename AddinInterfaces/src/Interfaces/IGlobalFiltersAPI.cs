/*
 * Declares server calls for global filters, each returning the payload together with a
 * MultiParamResultHttp. It also offers cache clearing for all filters or for one filter's memory
 * cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Interfaces
{
    public interface IGlobalFiltersAPI
    {
        /// <summary>
        /// useCache lets the caller choose whether cached data may be used.
        /// </summary>
        Task<(FilterValues, MultiParamResultHttp)> GetGlobalFilterData(ICallContext context,
            FilterBase filter, FilterValuesList globalFiltersObject, bool useCache);
        Task<(GlobalFilter, MultiParamResultHttp)> GetGlobalFilter(ICallContext context, int id, bool useCache);
        Task<(GlobalFilterList, MultiParamResultHttp)> GetGlobalFilters(ICallContext context, List<int> ids);
        void DeleteAllCache();
        void DeleteFilterMemoryCache(FilterBase filter);
    }
}
