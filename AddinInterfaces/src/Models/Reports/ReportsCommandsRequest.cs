/*
 * Request body for report commands. It carries the report metadata, untyped global filters, an
 * optional date picker value with its format string, and the add-in version, each under a
 * snake_case data-contract name. The nullable DatePicker lets a request carry no date value.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.ReportBuilder;

namespace AddinInterfaces.Models.Reports
{
    [DataContract]
    public class ReportsCommandsRequest
    {
        [DataMember(Name = "report_metadata")]
        public ReportMetadata ReportMetadata { get; set; }

        [DataMember(Name = "global_filters")]
        public object GlobalFilters { get; set; }

        [DataMember(Name = "date_picker")]
        public long? DatePicker { get; set; }

        [DataMember(Name = "date_picker_format")]
        public string DatePickerFormat { get; set; }

        [DataMember(Name = "addin_version")]
        public string AddinVersion { get; set; }
    }
}
