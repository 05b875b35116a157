/*
 * One catalog entry for an external table: its id, its name, its template id, and its dimension
 * field nested as a separate object holding an id and a name.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Tables
{
    [DataContract]
    public class ExTableCatalogItem
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "template_id")]
        public int TemplateId { get; set; }

        [DataMember(Name = "dimension_field")]
        public ExTableDimensionField DimensionField { get; set; }
    }
}
