/*
 * Widget info extended with the ids of the filters it is unified with, read from "filters".
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Functions
{
    [DataContract]
    public class UnifiedFiltersInfo : WidgetExternalInfo
    {
        [DataMember(Name = "filters")]
        public int[] Filters { get; set; }
    }
}
