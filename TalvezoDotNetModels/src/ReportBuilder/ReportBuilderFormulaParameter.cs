/*
 * Models one argument of a formula: a type, an optional address, an optional nested formula, a raw
 * value and a delimiter. DoDecode decodes each present part, recursing into the nested formula.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class ReportBuilderFormulaParameter : IHtmlDecode
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "address")]
        public ReportBuilderFormulaAddress Address { get; set; }

        /// <summary>
        /// A nested ReportBuilderFormula, which is how formula trees gain depth.
        /// </summary>
        [DataMember(Name = "formula")]
        public ReportBuilderFormula Formula { get; set; }

        [DataMember(Name = "value")]
        public object Value { get; set; }

        [DataMember(Name = "delimiter")]
        public string Delimiter { get; set; }

        public void DoDecode()
        {
            Type = Type?.HtmlDecode();
            Address?.DoDecode();
            Formula?.DoDecode();
            Delimiter = Delimiter?.HtmlDecode();
            // Value is an object, so HtmlDecodeIfString is used rather than HtmlDecode.
            Value = Value?.HtmlDecodeIfString();
        }
    }
}
