/*
 * Holds a server reply that carries a document and one of its versions, filled by data-contract
 * serialization. After deserialization, DoDecode HTML-decodes text in both objects. InitTags then
 * links each version tag to the document's tag configuration with the same id. The static
 * extensions read ids and return 0 when the response or the needed part is missing.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class CreateDocumentResponse : ISafeJsonValues
    {
        [DataMember]public DocumentVersion document_version;
        [DataMember] public Document document;

        /// <summary>
        /// This field has no DataMember, so it is never read from the JSON and stays at its default
        /// unless code sets it.
        /// </summary>
        public System.Net.HttpStatusCode httpResult;

        public void DoDecode()
        {
            document_version?.DoDecode();
            document?.DoDecode();
        }

        public void InitTags()
        {
            // If any part is missing this does nothing, and every tag keeps whatever Conf it had.
            if (document == null || document_version == null || document.tags_config == null || document_version.tags == null)
            {
                return;
            }
            foreach (TagConf tagConf in document.tags_config)
            {
                // Tags that share an id all get the same config object, and tags with no matching
                // config keep their current Conf.
                document_version.tags.Where(k => k.id == tagConf.id).ToList().ForEach(m => m.Conf = tagConf);
            }
        }

        public void DumpStats()
        {
             if (document_version!=null)
              {
                 LogHelper.Info($"Version:{document_version.id} Document:{document_version.document} LastUpdatedBy:{document_version.updated_by_user_str}");
              }
        }
    }

    public static class Extensions
    {
        public static int GetSafeDocumentVersionId(this CreateDocumentResponse obj)
        {
            if (obj?.document_version == null)
            {
                return 0;
            }
            // A version with current_version_id 12 and id 7 yields 12, and when current_version_id
            // is null it yields 7.
            return obj.document_version.current_version_id ?? obj.document_version.id;
        }

        public static int GetSafeDocumentId(this CreateDocumentResponse obj)
        {
            if (obj?.document == null)
            {
                return 0;
            }
            return obj.document.id;
        }

        public static int GetSafeDocumentLatestVersionId(this CreateDocumentResponse obj)
        {
            if (obj?.document?.latest_version_id == null)
            {
                return 0;
            }
            return obj.document.latest_version_id.Value;
        }
    }
}
