/*
 * Holds the "status" string of a test-connection response's details.
 */
using System.Runtime.Serialization;
namespace SyncToAllServiceCommon.Models
{
    [DataContract]
    public class TestConnectionDataResponseDetails
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }
    }
}
