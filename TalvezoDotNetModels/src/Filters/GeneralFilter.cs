/*
 * Models one filter condition with its fields, values and flags, and gives it value equality so
 * that filter lists can be compared. Key identifies the filter by its global filter id and its
 * fields. Equals uses Key, IsExcluded, IsList and the values compared as sorted strings. It
 * ignores Action, Id, Name, TemplateId, Type, AllowNulls, Override and CreatedFromSplit.
 * GetHashCode leaves out Key.
 */
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Interface;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Models;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;

namespace Talvezo.DotNet.Models.Filters
{
    [DataContract]
    public class GeneralFilter : ICollectionIdentify
    {
        [DataMember(Name = "action")]
        public string Action { get; set; }

        [DataMember(Name = "is_excluded")]
        public bool IsExcluded { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
        
        [DataMember(Name = "fields")]
        public FilterFields Fields { get; set; } = new FilterFields();

        [DataMember(Name = "template_id")]
        public int TemplateId { get; set; }

        [DataMember(Name = "global_filter_id")]
        public int GlobalFilterId { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The prefix appears only for a positive GlobalFilterId, and field parts are joined with
        /// no separator. Id 7 with fields (3, 12, Region) and (4, 12, Year) gives
        /// "7_3_12_Region4_12_Year"; null Fields gives just the prefix.
        /// </summary>
        public string Key => (GlobalFilterId > 0 ? $"{GlobalFilterId}_" : "") + (Fields?.Aggregate("", (a, f) => $"{a}{f.Id}_{f.TemplateId}_{f.Name}") ?? "");

        [DataMember(Name = "values")]
        [JsonConverter(typeof(DataObjectListConverter))]
        public DataObjectList Values { get; set; } = new DataObjectList();

        [DataMember(Name = "isList")]
        public bool IsList { get; set; }

        [DataMember(Name = "allow_nulls")]
        public bool AllowNulls { get; set; }

        [DataMember(Name = "override")]
        public bool Override { get; set; }

        [DataMember(Name = "created_from_split")]
        public bool? CreatedFromSplit { get; set; }

        public override bool Equals(object obj)
        {
            return obj != null && obj is GeneralFilter v && Equals(v);
        }

        public bool Equals(GeneralFilter other)
        {
            if (other == null)
            {
                return false;
            }

            // Values are compared by their ToString text after sorting, so order is ignored but
            // repeats count: ["a", "b"] equals ["b", "a"] but not ["a", "a", "b"].
            return Key.CmpNoCase(other.Key) &&
                IsExcluded == other.IsExcluded &&
                IsList == other.IsList &&
                Values.Select(a => a.ToString()).OrderBy(t => t).SequenceEqual(other.Values.Select(a => a.ToString()).OrderBy(t => t));
        }

        public override int GetHashCode()
        {
            // Built only from fields that Equals compares exactly; values are combined in an
            // order-independent way to match the sorted comparison.
            unchecked
            {
                int hash = IsExcluded ? 1 : 0;
                hash = hash * 31 + (IsList ? 1 : 0);
                if (Values != null)
                {
                    foreach (var value in Values)
                    {
                        hash += value?.ToString()?.GetHashCode() ?? 0;
                    }
                }
                return hash;
            }
        }
    }
}
