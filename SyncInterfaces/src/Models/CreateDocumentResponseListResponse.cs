/*
 * Wraps a list of document responses; DoDecode hands decoding to each element and does nothing
 * when the list itself is null.
 */
using Talvezo.DotNet.Utils.Logging;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SyncInterfaces.Interfaces;
namespace SyncInterfaces.Models
{
    [DataContract]
    public class CreateDocumentResponseListResponse : ISafeJsonValues
    {
        [DataMember]public List<CreateDocumentResponse> documents;

        public void DoDecode()
        {
            documents?.ForEach(d =>
            {
                d.DoDecode();
            });
        }
    }
}
