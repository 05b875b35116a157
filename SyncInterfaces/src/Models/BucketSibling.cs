/*
 * Data-contract model of one sibling bucket, a name and a required integer id; DoDecode
 * HTML-decodes only the name and leaves the id as received.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class BucketSibling : ISafeJsonValues
    {
        [DataMember]
        public string name { get; set; }

        [DataMember]
        public int id { get; set; }

        public void DoDecode()
        {
            name = StringUtils.HtmlDecode(name);
        }
    }
}
