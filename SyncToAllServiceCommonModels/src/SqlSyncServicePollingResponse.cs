/*
 * Carries a polling reply: a data-queries response code and the file box integrations listed with
 * it.
 */
using System.Runtime.Serialization;
namespace SyncToAllServiceCommon.Models
{
    [DataContract]
    public class SqlSyncServicePollingResponse
    {
        [DataMember(Name = "data_queries_response_code")]
        public int DataQueriesResponseCode { get; set; }

        [DataMember(Name = "data_queries_list")]
        public FileboxIntegrations FileboxIntegrations { get; set; }
    }
}
