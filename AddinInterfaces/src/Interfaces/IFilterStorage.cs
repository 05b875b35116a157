using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Holds filter values per workbook file, keyed by filter id.
    /// </summary>
    public interface IFilterStorage
    {
        /// <summary>
        /// Bulk marks the call as part of a batch of changes; it defaults to false.
        /// </summary>
        Task<FilterValues> AddOrReplaceFilter(
            ICallContext context,
            int id,
            FilterValues filterValues,
            bool bulk = false);

        FilterValues ReplaceFilterValues(ICallContext context, FilterValues filterValues);

        FilterValues AddOrReplaceFilter(
            ICallContext context,
            IFilter tableFile,
            FilterValues filterValues,
            bool bulk = false);

        /// <summary>
        /// Returns all filter values stored for the given file.
        /// </summary>
        FilterValuesList For(string file);

        /// <summary>
        /// Copies the stored filters of one file to another file name.
        /// </summary>
        void AttachFrom(string file, string toFile);

        void DeleteForFile(string file);

        /// <summary>
        /// Recalculates every filter, unlike RecalculateFilter, which recalculates one.
        /// </summary>
        void RecalculateAll(ICallContext context);

        /// <summary>
        /// This is blocking until all filters values are recalculated.
        /// Note that there is no need to call this method again upon open/save/save as - the add-in will
        /// keep the filters alive on these cases.
        /// </summary>
        Task<bool> LoadFilters(ICallContext context, TemplateTables allTemplates);

        /// <summary>
        /// Reset all filters to [all] values.
        /// </summary>
        void ResetFiltersValues(ICallContext context);

        void RemoveFilter(ICallContext context, int id);

        /// <summary>
        /// Looks up a single filter by file and id.
        /// </summary>
        FilterValues FindById(string file, int id);

        /// <summary>
        /// Recalculates the values of the selected filter based on the current filters dependencies.
        /// All other filters are untouched. 
        /// </summary>
        void RecalculateFilter(ICallContext context, IFilter filter);

        void ReplaceFilter(ICallContext context, FilterValues filterValues);
        void ClearAll(ICallContext context);
    }
}
