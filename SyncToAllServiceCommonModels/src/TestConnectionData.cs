/*
 * Wraps a data query to test together with a cache key.
 */
using System.Runtime.Serialization;

namespace SyncToAllServiceCommon.Models
{
    [DataContract]
    public class TestConnectionData
    {
        [DataMember(Name = "cache_key")]
        public string CacheKey { get; set; }

        [DataMember(Name = "integration_data")]
        public DataQuery DataQuery { get; set; }

        /// <summary>
        /// Throws if DataQuery is null; a null id prints as "dataQueryId=" with nothing after.
        /// </summary>
        public override string ToString()
        {
            return $"cache_key={CacheKey} dataQueryId={DataQuery.DataQueryId}";
        }
    }
}
