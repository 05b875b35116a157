/*
 * Request body for creating an external table from a template. It names the fields, the value
 * aggregations and the filters to include, and says whether rows are distinct.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Tables
{
    [DataContract]
    public class ExTableCreateRequest
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "template")]
        public int Template { get; set; }

        /// <summary>
        /// Nullable, so a table can be requested without a dimension field.
        /// </summary>
        [DataMember(Name = "dimension_field")]
        public int? DimensionField { get; set; }

        [DataMember(Name = "is_distinct")]
        public bool IsDistinct { get; set; }

        /// <summary>
        /// These lists start empty rather than null, so callers can add to them directly and an
        /// unused list still has an instance to serialise.
        /// </summary>
        [DataMember(Name = "fields")]
        public List<ExTableFieldRef> Fields { get; set; } = new List<ExTableFieldRef>();

        [DataMember(Name = "ex_table_vals")]
        public List<ExTableValRequest> ExTableVals { get; set; } = new List<ExTableValRequest>();

        [DataMember(Name = "filters")]
        public List<object> Filters { get; set; } = new List<object>();
    }
}
