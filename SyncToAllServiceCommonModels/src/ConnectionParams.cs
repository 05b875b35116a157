/*
 * Holds a connection's "url" value as ConnectionString, plus the compact JSON it was read from.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SyncToAllServiceCommon.Models
{
    [DataContract]
    public class ConnectionParams : IKeepsRawJson
    {
        [DataMember(Name = "url")]
        public string ConnectionString { get; set; }

        public string RawJson { get; set; }
    }
}
