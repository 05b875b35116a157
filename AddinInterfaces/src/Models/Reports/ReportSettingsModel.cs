/*
 * Report settings mapped by data contract: ReportId to "id", ReportName to "name", plus the
 * worksheet name and the "is_dynamic" flag.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Reports
{
    [DataContract]
    public class ReportSettingsModel
    {
        [DataMember(Name = "id")]
        public int ReportId { get; set; }

        [DataMember(Name = "name")]
        public string ReportName { get; set; }

        [DataMember(Name = "worksheet")]
        public string Worksheet { get; set; }

        [DataMember(Name = "is_dynamic")]
        public bool IsDynamic { get; set; }
    }
}
