/*
 * Describes one report builder cell: level, style name, a structured formula tree, alignment,
 * conditional formatting and a set of actions. DoDecode first runs the base cell decode, then
 * walks its own strings and the formula tree.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Styles;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class ReportBuilderCellData : BaseCellData
    {
        
        [DataMember(Name = "level")]
        public int Level { get; set; }

        [DataMember(Name = "style")]
        public string Style { get; set; }

        /// <summary>
        /// A tree of function and parameters, distinct from the plain Formula string inherited from
        /// the base class.
        /// </summary>
        [DataMember(Name = "complex_formula")]
        public ReportBuilderFormula ComplexFormula { get; set; }

        [DataMember(Name = "horizontal_alignment")]
        public string HorizontalAlignment { get; set; }

        [DataMember(Name = "vertical_alignment")]
        public string VerticalAlignment { get; set; }

        [DataMember(Name = "cond_format")]
        public string ConditionalFormatting { get; set; }

        
        /// <summary>
        /// Not visited by DoDecode below, so its Value and Formula keep whatever text they arrived
        /// with.
        /// </summary>
        [DataMember(Name = "actions")]
        public ReportBuilderCellDataActions Actions { get; set; }
        

        /// <summary>
        /// These two format strings are only declared here; nothing in this class applies them.
        /// </summary>
        public const string DefaultDateFormat = "MM/DD/yyyy";
        public const string DefaultIntegerFormat = "#,##0";
        public override void DoDecode()
        {
            // Runs first so the inherited value, type, formula and format are decoded before this
            // class's own members.
            base.DoDecode();
            Style = Style?.HtmlDecode();
            // Delegates to the formula, which decodes its function name and, through each
            // parameter, any nested formulas.
            ComplexFormula?.DoDecode();
            HorizontalAlignment = HorizontalAlignment?.HtmlDecode();
            VerticalAlignment = VerticalAlignment?.HtmlDecode();
            ConditionalFormatting = ConditionalFormatting?.HtmlDecode();
        }
    }
}
