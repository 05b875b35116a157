/*
 * Describes one data connection: its type, name, connection settings and whether it is a sync
 * service, plus a thread-safe bag to collect several.
 */
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyncToAllServiceCommon.Models
{
    [DataContract]
    public class DataIntegrations : ConcurrentBag<DataIntegration>
    {
        public DataIntegrations()
        {
        }

        /// <summary>
        /// Copies each item in; the bag keeps no input order, and a null sequence throws.
        /// </summary>
        public DataIntegrations(IEnumerable<DataIntegration> integs)
        {
            foreach (var i in integs)
            {
                Add(i);
            }
        }
    }

    [DataContract]
    public class DataIntegration
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Read through KeepRawJsonConverter so RawJson holds the whole "config" object, which
        /// IsChanged compares.
        /// </summary>
        [DataMember(Name = "config")]
        [JsonConverter(typeof(KeepRawJsonConverter<ConnectionParams>))]
        public ConnectionParams ConnectionParams { get; set; }

        [DataMember(Name = "is_sync_service")]
        public bool IsSyncService { get; set; }
    }
}
