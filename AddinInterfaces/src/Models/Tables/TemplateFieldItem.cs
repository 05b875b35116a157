/*
 * Describes one template field by id, name and type string, with a nullable hidden flag that may
 * be absent.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Tables
{
    [DataContract]
    public class TemplateFieldItem
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "is_hidden")]
        public bool? IsHidden { get; set; }
    }
}
