using System.Linq;
using Talvezo.DotNet.Models.Filters;
using static Talvezo.DotNet.Models.Filters.FilterStorage;
using Talvezo.DotNet.Models.Ribbons;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Infra.Helpers
{
    /// <summary>
    /// Converts between stored filters, general filters and ribbon filters.
    /// </summary>
    public static class FiltersExtensions
    {

        public static bool IsEquivalentByField(this FiltersStorageValues f1, FiltersStorageValues f2)
        {
            // Only the first field of each filter is compared; values are not compared.
            if (f1?.Fields == null || f2?.Fields == null || (f1.Fields.Count != 1 && f2.Fields.Count != 1)
                || f1.Fields.Count == 0 || f2.Fields.Count == 0)
            {
                return false;
            }

            return f1.Fields[0].EquivalentTo(f2.Fields[0]);
        }

        public static bool IsEquivalentToFilterByField(this FiltersStorageValues storageValues, GeneralFilter generalFilter)
        {
            // This is a weak equivalence check that determines two filters should "be the same filter" based on a subset of fields.
            // It only looks at the FIRST filter field.
            // In practice, all relevant filters have a single field.
            // The purpose is to check evolved states of filters, and effectively "patch" the filter with the correct values.
            if (storageValues?.Fields == null || generalFilter?.Fields == null || (storageValues.Fields.Count != 1 && generalFilter.Fields.Count != 1)
                || storageValues.Fields.Count == 0 || generalFilter.Fields.Count == 0)
            {
                return false;
            }

            return storageValues.Fields[0].EquivalentTo(generalFilter.Fields[0]);
        }

        public static FiltersStorageValues CreateFilterValues(this GeneralFilter gf)
        {
            // Values are stringified and blank entries dropped, so a list of only blanks becomes
            // empty and a null list stays null.
            FiltersStorageValues filterValues = new FiltersStorageValues
            {
                Type = gf.Type,
                DisplayName = gf.Name,
                Name = gf.Name,
                Id = gf.Id,
                IncludeNullValues = gf.AllowNulls,
                Values = gf.Values?.Select(v => v.ToString()).Where(s => !s.IsNullOrWhiteSpace()).ToList(),
                Fields = gf.Fields != null ? new FilterFields(gf.Fields) : null,
                CreatedFromSplit = gf.CreatedFromSplit,
                TableId = gf.TemplateId
            };
            return filterValues;
        }

        // Fill in the SAME instance in place so anything already holding that
        // instance sees the filter value update (CreateFilterValues makes a new one).
        public static void OverrideFilterValues(this FiltersStorageValues filterStorage, GeneralFilter gf)
        {
            filterStorage.Type = gf.Type;
            filterStorage.DisplayName = gf.Name;
            filterStorage.Name = gf.Name;
            filterStorage.Id = gf.Id;
            filterStorage.IncludeNullValues = gf.AllowNulls;
            filterStorage.Values = gf.Values?.Select(v => v.ToString()).Where(s => !s.IsNullOrWhiteSpace()).ToList();
            filterStorage.Fields = gf.Fields != null ? new FilterFields(gf.Fields) : null;
            filterStorage.CreatedFromSplit = gf.CreatedFromSplit;
            filterStorage.TableId = gf.TemplateId;
        }

        /// <summary>
        /// Ribbon filters built here are always global, and the stored name is used as the display
        /// name.
        /// </summary>
        public static RibbonFilter CreateRibbonFilter(this FiltersStorageValues filterStorage, RibbonObjectType ribbonType)
        {
            var updated = new RibbonFilter()
            {
                DisplayName = filterStorage.Name,
                Name = filterStorage.Name,
                RibbonObjectType = ribbonType.ToString(),
                IsGlobal = true,
                Id = filterStorage.Id
            };
            return updated;
        }
        
        public static RibbonFilter CreateRibbonFilter(this GeneralFilter gf, RibbonObjectType ribbonType)
        {
            var updated = new RibbonFilter()
            {
                DisplayName = gf.Name,
                Name = gf.Name,
                RibbonObjectType = ribbonType.ToString(),
                IsGlobal = true,
                Id = gf.Id
            };
            return updated;
        }
    }
}
