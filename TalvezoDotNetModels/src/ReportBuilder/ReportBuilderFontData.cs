/*
 * Describes a cell font: color, bold, italic, underline, name and size, with defaults for color
 * and size. DoDecode decodes only the two string members.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class ReportBuilderFontData : IHtmlDecode
    {
        [DataMember(Name = "color")]
        public string Color { get; set; } = DefaultFontColor;

        [DataMember(Name = "is_bold")]
        public bool IsBold { get; set; }

        [DataMember(Name = "is_italic")]
        public bool IsItalic { get; set; }

        [DataMember(Name = "is_underline")]
        public bool IsUnderline { get; set; }

        /// <summary>
        /// Not initialized from DefaultFontName, so it stays null unless a name is supplied.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Starts at DefaultFontSize, 11, when created by the constructor.
        /// </summary>
        [DataMember(Name = "size")]
        public int Size { get; set; } = DefaultFontSize;

        public void DoDecode()
        {
            Color  = Color?.HtmlDecode();
            Name  = Name?.HtmlDecode();
        }

        public const string DefaultFontName = "Arial";
        public const int DefaultFontSize = 11;
        public const string DefaultFontColor = "#000000";
    }
}
