/*
 * Request body that names the clone, serialised as the data-contract field "name".
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Reports
{
    [DataContract]
    public class ReportCloneRequest
    {
        [DataMember(Name = "name")]
        public string ClonedReportName { get; set; }
    }
}
