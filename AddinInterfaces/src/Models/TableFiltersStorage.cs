/*
 * Data-contract containers for saved table filters: each TableFiltersStorage carries a list of
 * filter value sets, and TableFiltersStorages is a serializable list of them.
 */
using Talvezo.DotNet.Models.Filters;
using System.Collections.Generic;
using FilterStorage = Talvezo.DotNet.Models.Filters.FilterStorage;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models
{
    [DataContract]
    public class TableFiltersStorage
    {
        [DataMember]
        public List<FilterStorage.FiltersStorageValues> FilterStorageValues { get; set; }
    }

    [DataContract]
    public class TableFiltersStorages : List<TableFiltersStorage>
    {
    }
}
