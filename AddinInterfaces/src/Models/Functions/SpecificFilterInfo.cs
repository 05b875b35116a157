/*
 * Adds a nullable filter id, serialized as filterId, to the WidgetExternalInfo data contract.
 */
using AddinInterfaces.Models.Electron;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Functions
{
    [DataContract]
    public class SpecificFilterInfo : WidgetExternalInfo
    {
        [DataMember(Name = "filterId")]
        public int? FilterId { get; set; }
    }
}
