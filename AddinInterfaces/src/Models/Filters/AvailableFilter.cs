/*
 * Data contract for a filter that can be offered for selection: its numeric id, name, type string
 * and the fields it can apply to, read from the lower-case JSON keys shown.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public class AvailableFilter
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "fields")]
        public List<AvailableFilterField> Fields { get; set; }
    }
}
