/*
 * Records a sheet's tab id and size; the defaults are -1 and 0.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models
{
    [DataContract]
    public class SheetXmlFileMetadata
    {
        [DataMember(Name = "tab_id")] public int TabId { get; set; } = -1;
        [DataMember(Name = "size")] public long Size { get; set; } = 0;
    }
}
