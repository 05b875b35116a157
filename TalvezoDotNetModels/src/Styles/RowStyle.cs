/*
 * Describes one row's id, index, height and freeze flag, plus a default height.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Styles
{
    [DataContract]
    public class RowStyle
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "index")]
        public int Index { get; set; }

        [DataMember(Name = "height")]
        public double Height { get; set; }

        [DataMember(Name = "freeze")]
        public bool Freeze { get; set; }
        /// <summary>
        /// A fractional height of 12.75, stored as a double.
        /// </summary>
        public const double DefaultHeight = 12.75;
    }
}
