/*
 * Pairs a user with a numeric update_time and formats that time for display through
 * ServerFormatting on each read.
 */
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class LastSubmitVersionData 
    {
        [DataMember(Name = "user")]
        public OpenedUser User { get; set; }

        [DataMember(Name = "update_time")]
        public long update_time { get; set; }

        public string UpdateTimeDisplay => ServerFormatting.ToDisplayDate(update_time);
    }
}
