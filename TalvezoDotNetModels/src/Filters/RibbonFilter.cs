/*
 * Ribbon entry record serialized under member names identical to its property names. It holds
 * identity, widget position and ordering values.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.Filters
{
    [DataContract]
    public class RibbonFilter : ICollectionIdentify
    {
        /// <summary>
        /// Held as text; the RibbonObjectType enum's ToString gives the names stored here.
        /// </summary>
        [DataMember(Name = "RibbonObjectType")]
        public string RibbonObjectType { get; set; }

        [DataMember(Name = "IsGlobal")]
        public bool IsGlobal { get; set; }

        [DataMember(Name = "CustomName")]
        public string CustomName { get; set; }

        [DataMember(Name = "WidgetKey")]
        public string WidgetKey { get; set; }

        [DataMember(Name = "Id")]
        public int Id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "WidgetSchemaId")]
        public int WidgetSchemaId { get; set; }

        /// <summary>
        /// RibbonFilters.GetByTemplateId matches its argument against this field.
        /// </summary>
        [DataMember(Name = "TableId")]
        public int TableId { get; set; }

        [DataMember(Name = "WidgetIndex")]
        public int WidgetIndex { get; set; }

        [DataMember(Name = "IndexOnRibbon")]
        public int IndexOnRibbon { get; set; }

        [DataMember(Name = "CustomOrderOnRibbon")]
        public int CustomOrderOnRibbon { get; set; }

        [DataMember(Name = "IsNewList")]
        public bool IsNewList { get; set; }

        [DataMember(Name = "OrderKey")]
        public int OrderKey { get; set; }

        [DataMember(Name = "DisplayName")]
        public string DisplayName { get; set; }
    }
}
