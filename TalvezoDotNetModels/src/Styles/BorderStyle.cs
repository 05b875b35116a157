/*
 * Holds a border side's color and style strings, which DoDecode decodes in place.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Styles
{
    [DataContract]
    public class BorderStyle: IHtmlDecode
    {
        [DataMember(Name = "color")]
        public string Color { get; set; }
        [DataMember(Name = "style")]
        public string Style { get; set; }
        
        public void DoDecode()
        {
            Color = Color?.HtmlDecode();
            Style = Style?.HtmlDecode();
        }
    }
}
