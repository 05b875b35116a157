/*
 * Data-contract shapes for a server reply that describes one user and a list of entries, each with
 * a domain and a name. No DataMember sets a Name, so the member names themselves must match the
 * JSON keys. None of these types hold logic.
 */
using Talvezo.DotNet.Utils.Logging;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace SyncInterfaces.Models
{
    [DataContract]
    public class ServerDomainUser
    {
        [DataMember]
        public string email { get; set; }

        [DataMember]
        public string username { get; set; }

        [DataMember]
        public string first_name { get; set; }

        [DataMember]
        public string last_name { get; set; }

        [DataMember]
        public bool is_active { get; set; }
    }

    [DataContract]
    public class ServerDomain
    {
        [DataMember]
        public string domain { get; set; }

        [DataMember]
        public string name { get; set; }
    }

    [DataContract]
    public class ServerUserInfo
    {
        [DataMember]
        public ServerDomainUser user { get; set; }

        [DataMember]
        public List<ServerDomain> groups { get; set; }
    }

}
