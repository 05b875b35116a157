/*
 * Extends widget external info with optional dontShow and isRefresh flags, serialised under those
 * data-contract names.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Refresh
{
    [DataContract]
    public class RefreshExternalInfo : WidgetExternalInfo
    {
        [DataMember(Name = "dontShow")]
        public bool? DontShow { get; set; }

        [DataMember(Name = "isRefresh")]
        public bool? IsRefresh { get; set; }
    }
}
