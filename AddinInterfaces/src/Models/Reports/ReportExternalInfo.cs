/*
 * Widget external info extended with the generated report id and the report id, under snake_case
 * data-contract names.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Reports
{
    [DataContract]
    public class ReportExternalInfo : WidgetExternalInfo
    {
        [DataMember(Name = "generated_report_id")]
        public int GeneratedReportId { get; set; }

        [DataMember(Name = "report_id")]
        public int ReportId { get; set; }
    }
}
