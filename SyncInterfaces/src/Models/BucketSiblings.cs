/*
 * List of siblings that HTML-decodes every element in place; an empty list does nothing.
 */
using SyncInterfaces.Interfaces;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class BucketSiblings : List<BucketSibling>, ISafeJsonValues
    {
        public void DoDecode()
        {
            ForEach(a => a.DoDecode());
        }
    }
}
