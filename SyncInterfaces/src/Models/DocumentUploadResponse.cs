/*
 * Carries a single document_version_id read from a JSON reply.
 */
namespace SyncInterfaces.Models
{
    [System.Runtime.Serialization.DataContract]
    public class DocumentUploadResponse
    {
        [System.Runtime.Serialization.DataMember] public int document_version_id;
    }
}
