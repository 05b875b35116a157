/*
 * Defines the fields common to every report cell: value, type, formula, format and two flags. Its
 * DoDecode is the base step that derived cell classes extend.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Styles;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class BaseCellData : IHtmlDecode
    {
        [DataMember(Name = "value")]
        public object Value { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "formula")]
        public string Formula { get; set; }

        [DataMember(Name = "format")]
        public string Format { get; set; }

        [DataMember(Name = "is_user_cell")]
        public bool IsUserCell { get; set; }

        [DataMember(Name = "clean_cell")]
        public bool CleanCell { get; set; }

        /// <summary>
        /// Virtual so subclasses decode their own members after calling this one; the two bool
        /// flags have nothing to decode and are left alone.
        /// </summary>
        public virtual void DoDecode()
        {
            // Value is typed as object, so it goes through HtmlDecodeIfString rather than
            // HtmlDecode.
            Value  = Value?.HtmlDecodeIfString();
            Type  = Type?.HtmlDecode();
            Formula  = Formula?.HtmlDecode();
            Format  = Format?.HtmlDecode();
        }
    }
}
