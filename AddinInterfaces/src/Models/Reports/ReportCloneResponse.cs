/*
 * Response to a clone request, giving the new report's id, name and template id under
 * data-contract names.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Reports
{
    [DataContract]
    public class ReportCloneResponse
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "template_id")]
        public int TemplateId { get; set; }
    }
}
