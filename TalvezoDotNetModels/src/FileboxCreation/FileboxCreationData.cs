/*
 * Carries a document id, a version id, a filebox name and a file name under snake_case
 * DataContract member names.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Models.FileboxCreation
{
    [DataContract]
    public class FileboxCreationData
    {
        /// <summary>
        /// doc_uuid and doc_ver_uuid stay plain strings; nothing here parses them as Guid values.
        /// </summary>
        [DataMember(Name = "doc_uuid")]
        public string DocumentGuid { get; set; }

        [DataMember(Name = "doc_ver_uuid")]
        public string DocumentVersionGuid { get; set; }

        [DataMember(Name = "filebox_name")]
        public string FileBoxName { get; set; }

        [DataMember(Name = "file_name")]
        public string FileName { get; set; }
    }
}
