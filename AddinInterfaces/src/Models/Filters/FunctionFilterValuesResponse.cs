/*
 * Pairs a name with its list of value strings, serialized as name and values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Filters
{
    public class FunctionFilterValuesResponse
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "values")]
        public List<string> Values { get; set; }
    }
}
