/*
 * Pairs a field id with the aggregator to apply to it in an external table.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Tables
{
    [DataContract]
    public class ExTableValRequest
    {
        [DataMember(Name = "field")]
        public int Field { get; set; }

        [DataMember(Name = "aggregator")]
        public string Aggregator { get; set; }
    }
}
