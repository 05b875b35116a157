/*
 * Data contracts for drill-down responses. DrillDownModel holds the serialized fields, empty
 * fields, value field and performance summary, plus in-memory members marked IgnoreDataMember,
 * such as the DataTable and details of the metric operand. DrillDownPaginationModel describes one
 * page of row objects with a link to the next page. DrillDownModels answers questions about a
 * batch of models, mostly through its first entry.
 */
using AddinInterfaces.Models.Performance;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncInterfaces.Interfaces;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// The DataMember names bind the snake_case keys of the payload to these properties.
    /// </summary>
    [DataContract]
    public class ValueField
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "currency_code")]
        public string CurrencyCode { get; set; }
        [DataMember(Name = "currency_symbol")]
        public string CurrencySymbol { get; set; }
        [DataMember(Name = "aggregator")]
        public string Aggregator { get; set; }
    }
    [DataContract]
    public class DrillDownModel
    {
        /// <summary>
        /// Has no DataMember attribute, so contract-based serialization neither reads nor writes
        /// it.
        /// </summary>
        public bool IsEmpty { get; set; } = false;
        [DataMember(Name = "fields")]
        public AxisList Fields { get; set; }
        [DataMember(Name = "empty_fields")]
        public AxisList EmptyFields { get; set; }
        [DataMember(Name = "value_field")]
        public ValueField ValueField { get; set; }
        [DataMember(Name = "performance")]
        public RequestPerformanceSummary Performance { get; set; }
        /// <summary>
        /// The members from here on carry IgnoreDataMember and exist only in memory, never in the
        /// payload.
        /// </summary>
        [IgnoreDataMember]
        public DrillDownErrorData ErrorData { get; set; }
        [IgnoreDataMember]
        public DataTable DT { get; set; }
        [IgnoreDataMember]
        public string SourceName { get; set; }
        [IgnoreDataMember]
        public Val ValuesColumn { get; set; }
        [IgnoreDataMember]
        public int TemplateId { get; set; }
        [IgnoreDataMember]
        public string TabName { get; set; }
        [IgnoreDataMember]
        public int? OperandMetricId { get; set; }
        [IgnoreDataMember]
        public int? DrilledMetricId { get; set; }
        [IgnoreDataMember]
        public string DrilledMetricName { get; set; }
        [IgnoreDataMember]
        public string OperandFailure { get; set; }
        [IgnoreDataMember]
        public bool OperandFailed { get; set; }
    }

    [DataContract]
    public class DrillDownPaginationModel : ISafeJsonValues
    {
        [DataMember(Name = "data")]
        public List<object> Objects { get; set; }
        [DataMember(Name = "next")]
        public string NextUrl { get; set; }
        [DataMember(Name = "table_version")]
        public int TableVersion { get; set; }
        [DataMember(Name = "page")]
        public int Page { get; set; }
        [DataMember(Name = "total_pages")]
        public int TotalPages { get; set; }
        [DataMember(Name = "lines_per_page")]
        public int LinesPerPage { get; set; }
        [DataMember(Name = "value_field")]
        public ValueField ValueField { get; set; }

        public void DoDecode()
        {
            // Replaces NextUrl with its HTML-decoded form; a null link stays null.
            NextUrl = NextUrl?.HtmlDecode();

            if (Objects != null && Objects.Any())
            {
                foreach (var o in Objects)
                {
                    (o as JToken)?.ToString()?.HtmlDecode();
                }
            }
        }
    }
    public class DrillDownModels : List<DrillDownModel>
    {
        public string FirstValueNameOrNull
        {
            get
            {
                // Reads the first model's ValuesColumn, which must be set; an empty list yields
                // null instead.
                return this.Count == 0 ? null : this[0].ValuesColumn.Name;
            }
        }
        public string FirstValueAggOrNull
        {
            get
            {
                return this.Count == 0 ? null : this[0].ValuesColumn.Aggregator;
            }
        }
        public int FirstTemplateId
        {
            get
            {
                // An empty list reports template id 0.
                return this.Count == 0 ? 0 : this[0].TemplateId;
            }
        }
        public bool IsSameValueName
        {
            get
            {
                // An empty batch reports false rather than the vacuous true that All would give.
                if (this.Count == 0)
                    return false;

                var val = this.First().ValuesColumn.Name;
                // Compares each value column name with the first one, e.g. Sales, Sales, Cost
                // gives false.
                return this.All(x => x.ValuesColumn.Name == val);
            }
        }
        public bool ContainsEmptyField(string fieldName)
        {
            // True when any model's EmptyFields is non-empty and holds fieldName; models with null
            // or empty EmptyFields are skipped.
            return this.Any(x => !x.EmptyFields.IsNullOrEmpty() && x.EmptyFields.GetByName(fieldName) != null);
        }
    }
}
