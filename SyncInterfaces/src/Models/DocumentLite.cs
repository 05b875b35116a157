/*
 * Reduced data-contract view of a document, with a nullable id and version id and a raw
 * update_time string; DoDecode HTML-decodes only the name.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;
using System.Runtime.Serialization;


namespace SyncInterfaces.Models
{
    [DataContract]
    public class DocumentLite : ISafeJsonValues
    {
        [DataMember]
        public int? id;

        [DataMember]
        public int? latest_version_id;

        [DataMember]
        public string name;

        [DataMember]
        public string update_time;
        public void DoDecode()
        {
            this.name = StringUtils.HtmlDecode(this.name);
        }
    }
}
