/*
 * Filter field reference for the window: an id and a template id that may be null.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
    [DataContract]
    public class FilterFieldForElectron
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "template_id")]
        public int? TemplateId { get; set; }
    }
}
