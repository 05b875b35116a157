/*
 * Groups four border sides; DoDecode decodes each side that is present, in the order top, right,
 * left, bottom.
 */
using Talvezo.DotNet.Utils.Interface;
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Styles
{
    [DataContract]
    public class BorderData : IHtmlDecode
    {
        [DataMember(Name = "top")]
        public BorderStyle Top { get; set; }

        [DataMember(Name = "bottom")]
        public BorderStyle Bottom { get; set; }
        
        
        [DataMember(Name = "right")]
        public BorderStyle Right { get; set; }
        
        [DataMember(Name = "left")]
        public BorderStyle Left { get; set; }

        public void DoDecode()
        {
            Top?.DoDecode();
            Right?.DoDecode();
            Left?.DoDecode();
            Bottom?.DoDecode();
        }
    }
}
