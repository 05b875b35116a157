/*
 * JSON shapes for an upload configuration reply: a bucket number, which is null when the key is
 * absent or null, and a list of templates, each with an id and a name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class UploadConfigResponse
    {
        [DataMember(Name = "bucket")]
        public int? Bucket { get; set; }

        [DataMember(Name = "templates")]
        public List<TemplateResponse> Templates { get; set; }
    }

    [DataContract]
    public class TemplateResponse
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
