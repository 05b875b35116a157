/*
 * Wraps a published range as a grid of nested lists of cells, each of which also records its own
 * row and column index.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Filters;
using Talvezo.DotNet.Models.FileboxCreation;
using Talvezo.DotNet.Models.Grouping;
using Talvezo.DotNet.Models.Styles;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class PublishRangeData
    {
        [DataMember(Name = "data")]
        public List<List<PublishRangeCellData>> Data { get; set; }
    }
}
