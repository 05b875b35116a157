/*
 * Carries request fields for a document operation: file name, user credentials and ids, document
 * and version ids, and two flags.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models
{
    [DataContract]
    public class RequestDto
    {
        [DataMember(Name  = "file_name")]
        public string FileName { get; set; } = string.Empty;

        [DataMember(Name = "user_name")]
        public string UserName { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "user_id")]
        public string UserId { get; set; }

        [DataMember(Name = "document_id")]
        public string DocumentId { get; set; }

        /// <summary>
        /// Bound to doc_version_id even though the property is named UserVersionId.
        /// </summary>
        [DataMember(Name = "doc_version_id")]
        public string UserVersionId { get; set; }

        [DataMember(Name = "decrypt")]
        public bool Decrypt { get; set; }

        [DataMember(Name = "ignoreCase")]
        public bool IgnoreCase { get; set; }
    }
}
