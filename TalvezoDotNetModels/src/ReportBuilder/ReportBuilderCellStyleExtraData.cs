/*
 * Holds extra cell settings: type, alignments, an optional level and a format. DoDecode decodes
 * the four string members in place and leaves Level untouched.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Styles;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class ReportBuilderCellStyleExtraData: IHtmlDecode
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        
        [DataMember(Name = "horizontal_alignment")]
        public string HorizontalAlignment { get; set; }
        
        
        [DataMember(Name = "vertical_alignment")]
        public string VerticalAlignment { get; set; }

        /// <summary>
        /// Nullable, so an absent level stays null instead of becoming 0.
        /// </summary>
        [DataMember(Name = "level")]
        public int? Level { get; set; }
        
        [DataMember(Name = "format")]
        public string Format { get; set; }

        public void DoDecode()
        {
            Type = Type?.HtmlDecode();
            HorizontalAlignment = HorizontalAlignment?.HtmlDecode();
            VerticalAlignment = VerticalAlignment?.HtmlDecode();
            Format = Format?.HtmlDecode();
        }
    }
}
