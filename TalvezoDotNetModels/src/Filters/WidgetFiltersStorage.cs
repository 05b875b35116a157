/*
 * Holds stored filter values under a key, with read helpers that tolerate a null
 * FilterStorageValues list. In that case the list properties return empty lists and the single
 * lookups return null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Models.Filters
{
    [DataContract]
    public class WidgetFiltersStorage
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public List<FilterStorage.FiltersStorageValues> FilterStorageValues { get; set; }

        public List<int> AllIds => FilterStorageValues?.Select(a => a.Id)?.ToList() ?? new List<int>();

        /// <summary>
        /// Entries with null Fields are dropped, so this list can be shorter than AllIds.
        /// </summary>
        public List<FilterFields> AllFields => FilterStorageValues?.Select(a => a.Fields)?.Where(f => f != null)?.ToList() ?? new List<FilterFields>();

        public List<FilterStorage.FiltersStorageValues> GetByTemplateId(int templateId)
        {
            if (FilterStorageValues != null)
            {
                return FilterStorageValues.Where(k => k.TableId.ToIntOrZero() == templateId).ToList();
            }

            return new List<FilterStorage.FiltersStorageValues>();
        }

        public FilterStorage.FiltersStorageValues GetByFilterId(int id)
        {
            return FilterStorageValues?.FirstOrDefault(a => a.Id == id);
        }

        public FilterStorage.FiltersStorageValues GetByFilterByName(string name)
        {
            // A null name returns null. Entries with a null Name are skipped, and the first
            // CmpNoCase match wins.
            return name != null ? FilterStorageValues?.FirstOrDefault(a => a.Name != null && a.Name.CmpNoCase(name)) : null;
        }
    }
}
