/*
 * One template: its id, its name, an optional data model id and its fields. Fields starts as an
 * empty list rather than null, so items can be added to it straight away.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Tables
{
    [DataContract]
    public class TemplateCatalogItem
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "data_model")]
        public int? DataModel { get; set; }

        [DataMember(Name = "fields")]
        public List<TemplateFieldItem> Fields { get; set; } = new List<TemplateFieldItem>();
    }
}
