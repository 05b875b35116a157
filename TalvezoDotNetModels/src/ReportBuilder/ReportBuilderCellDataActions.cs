/*
 * Bundles per-cell action flags and an optional value and formula. Unlike the cell classes it has
 * no DoDecode, so its strings are never passed through HtmlDecode.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.ReportBuilder
{
    [DataContract]
    public class ReportBuilderCellDataActions
    {
        [DataMember(Name = "is_user_cell")]
        public bool IsUserCell { get; set; }

        [DataMember(Name = "clean_cell")]
        public bool CleanCell { get; set; }

        [DataMember(Name = "skip_set_data_json")]
        public bool SkipSetDataJson { get; set; }

        [DataMember(Name = "value")]
        public object Value { get; set; }

        [DataMember(Name = "formula")]
        public string Formula { get; set; }
    }
}
