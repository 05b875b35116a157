/*
 * Extends the base cell with an optional header level and the cell's own row and column position
 * for a published range.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.ReportBuilder;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    
    [DataContract]
    public class PublishRangeCellData : BaseCellData
    {
        
        /// <summary>
        /// Nullable, so a cell without a header level stays null rather than 0.
        /// </summary>
        [DataMember(Name = "header_level")]
        public int? HeaderLevel { get; set; }
        
        [DataMember(Name = "row_index")]
        public int RowIndex { get; set; }
        
        [DataMember(Name = "column_index")]
        public int ColumnIndex { get; set; }
    }
}
