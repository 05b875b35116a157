/*
 * Wraps FiltersStorageValues, the DataContract shape of a stored filter. Its members serialize
 * under their property names, except Fields. IsAllSelected has no DataMember, so it is computed
 * and never serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Models.Filters
{
    public class FilterStorage
    {
        [DataContract]
        public class FiltersStorageValues
        {
            [DataMember]
            public int Id { get; set; }

            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public int? TableId { get; set; }

            [DataMember]
            public bool ListOnly { get; set; }

            [DataMember]
            public string Type { get; set; }

            [DataMember]
            public List<string> Values { get; set; }

            [DataMember]
            public List<string> AllValues { get; set; }

            [DataMember]
            public bool FunctionFilter { get; set; }

            [DataMember]
            public string DisplayName { get; set; }

            [DataMember]
            public bool IncludeNullValues { get; set; }

            /// <summary>
            /// Only this member has an explicit lowercase name, "fields".
            /// </summary>
            [DataMember(Name = "fields")]
            public FilterFields Fields { get; set; }

            [DataMember]
            public bool? CreatedFromSplit { get; set; }

            [DataMember]
            public bool? IsExcluded { get; set; }

            [DataMember]
            public bool? IsRestrictValues { get; set; }

            /// <summary>
            /// An empty Values list counts as all selected. Otherwise only counts are compared, so
            /// 3 chosen of 3 in AllValues is all selected without checking which values they are.
            /// </summary>
            public bool IsAllSelected => Values.IsNullOrEmpty() || (Values != null && AllValues != null && Values.Count == AllValues.Count);
        }
    }
}
