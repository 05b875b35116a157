/*
 * Data-contract reply carrying an integer status and a document id, neither nullable.
 */
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class CheckDocumentResponse
    {
        [DataMember]
        public int status;

        [DataMember]
        public int document_id;
    }
}
