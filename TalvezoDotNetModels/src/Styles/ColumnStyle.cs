/*
 * Describes one column's id, index, width, freeze and hidden flags.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Styles
{
    [DataContract]
    public class ColumnStyle
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Starts at -1 when created by the constructor, unlike RowStyle.Index, which starts at 0.
        /// </summary>
        [DataMember(Name = "index")]
        public int Index { get; set; } = -1;

        [DataMember(Name = "width")]
        public double Width { get; set; }

        [DataMember(Name = "freeze")]
        public bool Freeze { get; set; }

        [DataMember(Name = "hidden")]
        public bool Hidden { get; set; }
    }
}
