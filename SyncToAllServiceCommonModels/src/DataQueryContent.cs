/*
 * Holds a query's text and URL from "config"; RawJson has no DataMember, so the serializer skips
 * it and KeepRawJsonConverter sets it.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SyncToAllServiceCommon.Models
{

    [DataContract]
    public class DataQueryContent : IKeepsRawJson
    {
        [DataMember(Name = "query")]
        public string Query { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        public string RawJson { get; set; }
    }

  
}
