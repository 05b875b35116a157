/*
 * Describes a cell's look: font, fill color, borders and left padding. DoDecode hands the font and
 * border to their own DoDecode and decodes the fill color itself.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Styles;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class ReportBuilderCellStyleData : IHtmlDecode
    {

        [DataMember(Name = "font")]
        public ReportBuilderFontData Font { get; set; }

        [DataMember(Name = "fill_color")]
        public string FillColor { get; set; } = DefaultFillColor;

        [DataMember(Name = "border")]
        public BorderData Border { get; set; }
        
        [DataMember(Name ="padding_left")]
        public int? PaddingLeft { get; set; }
        /// <summary>
        /// PaddingLeft is a number and is skipped; a null Font or Border is simply passed over.
        /// </summary>
        public void DoDecode()
        {
            Font?.DoDecode();
            FillColor = FillColor?.HtmlDecode();
            Border?.DoDecode();
        }

        public const string DefaultFillColor = "#FFFFFF";
        public const int DefaultRowHeight = 15;
    }
}
