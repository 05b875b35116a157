/*
 * Data-contract filter model that hands its guid and server data to the ElectronModel base and
 * serializes the filter id and type as filterId and filterType.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
    [DataContract]
    public class SpecificFilterModel : ElectronModel
    {
        public SpecificFilterModel(string guid, ManagedFileServerData serverData)
            : base(guid, serverData)
        {
        }

        [DataMember(Name = "filterId")]
        public int FilterId { get; set; }

        [DataMember(Name = "filterType")]
        public string FilterType { get; set;  }
    }
}
