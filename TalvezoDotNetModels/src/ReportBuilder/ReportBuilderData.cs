/*
 * Defines the full payload of a report builder document: identity, a grid of cells, functions,
 * theme, row and column styles, groups, reference fields, id lists, date picker settings, filters,
 * file box data and cycle details. Member names mix snake, kebab and camel case, and each
 * DataMember name has to match the incoming keys exactly. A computed flag reports whether both id
 * lists arrived.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Filters;
using Talvezo.DotNet.Models.FileboxCreation;
using Talvezo.DotNet.Models.Grouping;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Models.Styles;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    /// <summary>
    /// An empty data contract used only as the base type of ReportBuilderData here.
    /// </summary>
    [DataContract]
    public class BaseData
    {

    }
    
    [DataContract]
    public class ReportBuilderData : BaseData
    {
        
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "origin")]
        public string Origin { get; set; }

        [DataMember(Name = "template_id")]
        public int TemplateId { get; set; }

        /// <summary>
        /// Nested lists of cells; each inner list is one entry of the outer list.
        /// </summary>
        [DataMember(Name = "data")]
        public List<List<ReportBuilderCellData>> Data { get; set; }

        [DataMember(Name = "functions")]
        public List<ReportBuilderFunctionData> Functions { get; set; }

        [DataMember(Name = "theme")]
        public ReportBuilderThemeData Theme { get; set; }

        [DataMember(Name = "row-styles")]
        public List<RowStyle> RowStyles { get; set; }

        [DataMember(Name = "column-styles")]
        public List<ColumnStyle> ColumnStyles { get; set; }

        [DataMember(Name = "column-groups")]
        public List<GroupObjectsWithIds> ColumnGroups { get; set; }

        /// <summary>
        /// Bound to the camel-case key "referenceFields", unlike the kebab-case keys around it.
        /// </summary>
        [DataMember(Name ="referenceFields")]
        public List<ReportBuilderReferenceField> ReferenceFields { get; set; }

        [DataMember(Name = "row-ids")]
        public List<string> RowIds { get; set; }

        [DataMember(Name = "column-ids")]
        public List<string> ColumnIds { get; set; }

        /// <summary>
        /// A nullable long, separate from DatePickerFormat, which carries its format as a string.
        /// </summary>
        [DataMember(Name = "date_picker")]
        public long? DatePicker { get; set; }

        [DataMember(Name = "date_picker_format")]
        public string DatePickerFormat { get; set; }

        [DataMember(Name = "global_filters")]
        public GeneralFilters GlobalFilters { get; set; }

        [DataMember(Name = "file_box_data")]
        public FileboxCreationData FileBoxData { get; set; }

        [DataMember(Name = "design_option")]
        public string DesignOption { get; set; }

        [DataMember(Name = "cycle_name")]
        public string CycleName { get; set; }

        [DataMember(Name = "cycle_year")]
        public int? CycleYear { get; set; }
        
        /// <summary>
        /// The JSON key is currency_code while the property is named ReportingCurrency.
        /// </summary>
        [DataMember(Name = "currency_code")]
        public string ReportingCurrency { get; set; }

        /// <summary>
        /// True only when both lists are non-null; empty lists still count, so two empty lists give
        /// true.
        /// </summary>
        public bool SetReportIds => RowIds != null && ColumnIds != null;

        public const int DefaultRowHeight = 15;
        /// <summary>
        /// A fixed offset of 2 rows, exposed for code that places rows relative to field
        /// references.
        /// </summary>
        public const int RowsOffsetFromFieldReferences = 2;
    }
}
