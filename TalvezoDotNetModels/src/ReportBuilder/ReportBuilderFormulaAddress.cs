using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    /// <summary>
    /// Points a formula parameter at a target by reference id and kind, with optional row and
    /// column offsets and two anchoring flags. DoDecode decodes only RefId.
    /// </summary>
    [DataContract]
    public class ReportBuilderFormulaAddress : IHtmlDecode
    {
        [DataMember(Name = "ref-id")]
        public string RefId { get; set; }

        /// <summary>
        /// Defaults to "row" when created by the constructor; Kind is not decoded.
        /// </summary>
        [DataMember(Name = "kind")]
        public string Kind { get; set; } = "row";

        /// <summary>
        /// Both offsets are nullable, so a missing offset stays null rather than 0.
        /// </summary>
        [DataMember(Name = "row-offset")]
        public int? RowOffset { get; set; }

        [DataMember(Name = "column-offset")]
        public int? ColumnOffset { get; set; }

        [DataMember(Name = "row-anchored")]
        public bool IsRowAnchored { get; set; }

        [DataMember(Name = "column-anchored")]
        public bool IsColumnAnchored { get; set; }

        public void DoDecode()
        {
            RefId = RefId?.HtmlDecode();
        }
    }
}
