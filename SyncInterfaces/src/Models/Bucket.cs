/*
 * Data-contract model of a bucket with a type, name, optional id and siblings; DoDecode
 * HTML-decodes its own strings and then the names of its siblings.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;
using System.Runtime.Serialization;


namespace SyncInterfaces.Models
{
    [DataContract]
    public class Bucket : ISafeJsonValues
    {
        [DataMember]
        public string type { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public int? id { get; set; }

        [DataMember]
        public BucketSiblings siblings;
        public void DoDecode()
        {
            type = StringUtils.HtmlDecode(type);
            name = StringUtils.HtmlDecode(name);
            // The null-conditional call lets a bucket without siblings still decode.
            siblings?.DoDecode();
        }
    }
}
