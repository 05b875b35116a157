/*
 * Holds a table's payload: field descriptions, rows of values, request performance and the table
 * id, exchanged under data-contract member names. OrderedFields and IsSqlQuery carry no
 * DataMember, so they stay outside that contract.
 */
using System.Runtime.Serialization;
using AddinInterfaces.Models.Performance;
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Models;

namespace AddinInterfaces.Models
{
    [System.Runtime.Serialization.DataContract]
    public class WidgetDataForTable : ISafeJsonValues
    {
        [System.Runtime.Serialization.DataMember(Name = "fields")]
        public WidgetTableFields Fields { get; set; } = new WidgetTableFields();
        public WidgetTableFields OrderedFields { get; set; } = new WidgetTableFields();
        [System.Runtime.Serialization.DataMember(Name = "data")]
        public DataRowsList Data { get; set; }
        [System.Runtime.Serialization.DataMember(Name = "performance")]
        public RequestPerformanceSummary ApiPerformance { get; set; }
        public bool IsSqlQuery { get; set; }

        public bool IsEmpty
        {
            // True when Fields is null or has no entries, or when Data reports null or empty, so
            // rows without any fields also count as empty.
            get { return Fields == null || Fields.Count == 0 || Data.IsNullOrEmpty(); }
        }

        [DataMember(Name="table_id")]
        public int ExTableId { get; set; }

        public void DoDecode()
        {
            Fields?.DoDecode();
        }
    }
}
