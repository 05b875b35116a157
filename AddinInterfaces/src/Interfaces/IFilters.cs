using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Services related to the ribbon filters
    /// </summary>
    public interface IFilters
    {
        /// <param name="file">The full file name</param>
        /// <param name="filterInfo">Info about the filter</param>
        FilterValues GetFilter(string file, FilterBaseInfo filterInfo);

        /// <summary>
        /// ForceRecalculate requests recalculation even when values may be unchanged; it defaults
        /// to false.
        /// </summary>
        Task<bool> UpdateValues_Async(
            ICallContext context,
            FilterValues newValues,
            bool forceRecalculate = false);
    }
}
