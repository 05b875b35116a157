/*
 * Defines one data query as read from JSON: sync interval, the connection it runs against, its
 * query config and whether only changes are synced.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace SyncToAllServiceCommon.Models
{
    [DataContract]
    public class DataQuery
    {
        [DataMember(Name = "sync_interval")]
        public string SyncInterval { get; set; }

        [DataMember(Name = "connection")]
        public DataIntegration Connection { get; set; }

        /// <summary>
        /// A "config" value that is not a JSON object is converted without RawJson being filled, so
        /// it stays null.
        /// </summary>
        [DataMember(Name = "config")]
        [JsonConverter(typeof(KeepRawJsonConverter<DataQueryContent>))]
        public DataQueryContent DataQueryContent { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Dump is inserted when true, only changes are inserted if false
        /// </summary>
        [DataMember(Name = "sync_only_changes")]
        public bool SyncOnlyChanges { get; set; }

        /// <summary>
        /// Nullable, so a missing or null "id" stays null rather than becoming 0.
        /// </summary>
        [DataMember(Name = "id")]
        public int? DataQueryId { get; set; }

        /// <summary>
        /// Not in use now
        /// </summary>
        [DataMember(Name = "update_time")]
        public long? UpdateTime { get; set; }

        public bool IsTime(DateTime date)
        {
            return true;
        }
    }
}
