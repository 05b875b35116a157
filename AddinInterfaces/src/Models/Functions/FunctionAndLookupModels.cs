/*
 * Models the request and response of a function data call. BuildFromParameters flattens a call's
 * parameter names and values into name/value pairs, swapping null or blank values for a null
 * token. FunctionDataQueries groups those pairs by client key, and each FunctionDataFields
 * dictionary merges them into one field per name, mutating the fields in place.
 * FunctionDataRequest carries the queries out, with each query's fields sent sorted by name. On
 * the way back, FunctionDataResponse holds one result per client key, and DoDecode HTML-decodes
 * those keys through the result lists.
 */
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using DotNetModels = Talvezo.DotNet.Models;

namespace AddinInterfaces.Models.Functions
{
    [DataContract]
    public class DataBuilder : WidgetExternalInfo
    {
        [DataMember(Name = "buildedFormula")]
        public string Formula { get; set; }

        [DataMember(Name = "functionId")]
        public string FunctionId { get; set; }

        [DataMember(Name = "report_id")]
        public int ReportId { get; set; }

        [DataMember(Name = "kind")]
        public string Kind { get; set; }

        /// <summary>True when the kind is "metric".</summary>
        public bool IsMetric => string.Equals(Kind, "metric", StringComparison.OrdinalIgnoreCase);
    }

    [DataContract]
    public class FunctionDataRequest {

        [DataMember(Name = "queries")]
        public FunctionDataQueriesList Queries { get; set; }

        [DataMember(Name = "global_filters")]
        public object GlobalFiltersList { get; set; }

        [DataMember(Name = "function_filters")] 
        public object FunctionFilters { get; set; }

        [DataMember(Name = "addin_version")]
        public string AddinVersion { get; set; }

        /// <summary>
        /// The frame date filter's reference date; omitted when not set.
        /// </summary>
        [DataMember(Name = "frame_date_filter_reference_date")]
        public long? FrameDateFilterReferenceDate { get; set; }

        /// <summary>
        /// A serializer that honours the ShouldSerialize naming convention omits the reference date
        /// when it is null. The same pattern applies to CurrencyCode and AggType below.
        /// </summary>
        public bool ShouldSerializeFrameDateFilterReferenceDate() => FrameDateFilterReferenceDate.HasValue;

        /// <summary>
        /// Currency code; omitted when blank.
        /// </summary>
        [DataMember(Name = "currency_code")]
        public string CurrencyCode { get; set; }

        public bool ShouldSerializeCurrencyCode() => !CurrencyCode.IsNullOrWhiteSpace();

        /// <summary>Which fetch scope this request belongs to.</summary>
        public FunctionFetchScope Scope { get; set; }

        /// <summary>
        /// Maps Client Key -> requested Cell Address
        /// </summary>
        public Dictionary<string, string> ToClientList() => Queries.ToDictionary(y => y.ClientKey, value => value.Fields.OneAddress);
    }

    /// <summary>
    /// A named list type, so "queries" serializes as an array of query objects.
    /// </summary>
    public class FunctionDataQueriesList : List<FunctionDataQuery> {
        public FunctionDataQueriesList() { }
        public FunctionDataQueriesList(IEnumerable<FunctionDataQuery> query) : base(query) { }
    }

    [DataContract]
    public class FunctionDataField
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "values")]
        public HashSet<object> Values { get; set; }

        /// <summary>
        /// Address and AllValuesKey have no DataMember, so data-contract serialization never sends
        /// them. Build sets Address, and the field's address is exposed through OneAddress.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// A public field with one builder per instance, filled by Build through AppendTwo for
        /// every value added, including values already present in Values.
        /// </summary>
        public StringBuilder AllValuesKey = new StringBuilder();
    }

    public class FunctionDataFields : Dictionary<string, FunctionDataField>
    {
        public FunctionDataFields() { }
        public FunctionDataFields(Dictionary<string, FunctionDataField> dict) : base(dict) { }

        /// <summary>The first non-blank address among the fields.</summary>
        public string OneAddress => Values.FirstOrDefault(a => !a.Address.IsNullOrWhiteSpace())?.Address;

        /// <summary>
        /// Merges another field set into this one by field name. A field is created only when one
        /// of its values survives the IsAnyTotalParam check, so a name whose values are all skipped
        /// gets no entry.
        /// </summary>
        public void Build(FunctionDataFields arrayParams, string address)
        {
            foreach (var item in arrayParams)
            {
                foreach (var val in item.Value.Values)
                {
                    if (NewFunctionHelpers.IsAnyTotalParam(item.Key, val))
                    {
                        continue;
                    }

                    FunctionDataField param;
                    if (!ContainsKey(item.Key))
                    {
                        param = this[item.Key] = new FunctionDataField()
                        {
                            Name = item.Key,
                            Values = []
                        };
                    }
                    else
                    {
                        param = this[item.Key];
                    }

                    // Overwritten for every kept value, so the field ends with the address of the
                    // latest Build call.
                    param.Address = address;
                    param.AllValuesKey.AppendTwo(val.ToString(), "_");
                    param.Values.AddIfNotExists(val);
                }
            }
        }

        /// <summary>
        /// Merges name/value pairs, so repeated names fold into one field. For example,
        /// [("Region","EU"),("Region","US")] gives a single Region field whose Values are {EU, US}.
        /// </summary>
        public void Build(List<KeyValuePair<string, object>> arrayParams, string address)
        {
            foreach (var item in arrayParams)
            {
                FunctionDataField param;
                if (!ContainsKey(item.Key))
                {
                    param = this[item.Key] = new FunctionDataField()
                    {
                        Name = item.Key,
                        Values = []
                    };
                }
                else
                {
                    param = this[item.Key];
                }

                param.Address = address;

                // An array value is expanded element by element, so each element becomes its own
                // value, and its text is added to AllValuesKey.
                if (item.Value is Array array)
                {
                    foreach (var val in array)
                    {
                        param.AllValuesKey.AppendTwo(val.ToString(), "_");
                        param.Values.AddIfNotExists(val);
                    }
                }
                else
                {
                    param.AllValuesKey.AppendTwo(item.Value.ToString(), "_");
                    param.Values.AddIfNotExists(item.Value);
                }

            }
        }
    }

    [DataContract]
    public class FunctionDataQuery
    {
        [DataMember(Name = "client_key")]
        public string ClientKey { get; set; }

        /// <summary>
        /// Recomputed on every read and sorted by name, so the serialized field order does not
        /// depend on insertion order. The Fields dictionary itself is not a data member.
        /// </summary>
        [DataMember(Name = "fields")]
        public IList<FunctionDataField> FieldsToSend => Fields.Values.OrderBy(a => a.Name).ToList();

        [DataMember(Name = "agg_type")]
        public string AggType { get; set; }

        public bool ShouldSerializeAggType() => !AggType.IsNullOrWhiteSpace();

        public FunctionDataFields Fields { get; set; } = new FunctionDataFields();
    }

    [DataContract]
    public class FunctionDataQueries : Dictionary<string, FunctionDataQuery>
    {
        public FunctionDataQueries() { }
        /// <summary>
        /// Copies the key-to-query entries, but the FunctionDataQuery objects are shared with the
        /// source, so a Build through either dictionary changes both.
        /// </summary>
        public FunctionDataQueries(FunctionDataQueries other) : base(other) { }
        public FunctionDataQueries(Dictionary<string, FunctionDataQuery> dict) : base(dict) { }

        /// <summary>
        /// Reuses the query for an existing client key. aggType is stored only when the query is
        /// created, so later calls keep the first value.
        /// </summary>
        public void AddFromParams(string clientKey, List<KeyValuePair<string, object>> arrayParams, string address, string aggType)
        {
            FunctionDataQuery q;
            if (ContainsKey(clientKey))
            {
                q = this[clientKey];
            }
            else
            {
                q = this[clientKey] = new FunctionDataQuery()
                {
                    ClientKey = clientKey,
                    AggType = aggType
                };
            }

            q.Fields.Build(arrayParams, address);
        }

        /// <summary>
        /// Same get-or-create as AddFromParams, but it merges an existing field set and applies its
        /// IsAnyTotalParam filtering.
        /// </summary>
        public void AddFromOther(string clientKey, FunctionDataFields otherParams, string address, string aggType)
        {
            FunctionDataQuery q;
            if (ContainsKey(clientKey))
            {
                q = this[clientKey];
            }
            else
            {
                q = this[clientKey] = new FunctionDataQuery()
                {
                    ClientKey = clientKey,
                    AggType = aggType
                };
            }

            q.Fields.Build(otherParams, address);
        }

        /// <summary>
        /// Maps null or a whitespace-only string to DataProcessingExtensions.Null and returns
        /// anything else unchanged. For example, "  " becomes the token, while "EU" and 0 pass
        /// through.
        /// </summary>
        private static object ReplaceBlankWithNullToken(object v)
        {
            return v switch
            {
                null => DataProcessingExtensions.Null,
                string s when string.IsNullOrWhiteSpace(s) => DataProcessingExtensions.Null,
                _ => v
            };
        }

        /// <summary>
        /// Blank names are dropped entirely. Arrays are flattened, so ("Region", ["EU", ""]) adds
        /// ("Region","EU") and ("Region", null token).
        /// </summary>
        private static void SplitAndAdd(List<KeyValuePair<string, object>> result, string name, object val)
        {
            if (name.IsNullOrWhiteSpace())
            {
                return;
            }
            if (val is Array arr)
            {
                foreach (var item in arr)
                {
                    result.Add(new KeyValuePair<string, object>(name, ReplaceBlankWithNullToken(item)));
                }
                return;
            }
            result.Add(new KeyValuePair<string, object>(name, ReplaceBlankWithNullToken(val)));
        }

        /// <summary>
        /// Reads ParamValues at the same index as ParamNames, so ParamValues must be at least as
        /// long. It appends to StructuresQueryParams without clearing the list first.
        /// </summary>
        public static void BuildFromParameters(FunctionCallParams functionCallParams)
        {
            for (int paramIndex = 0; paramIndex < functionCallParams.ParamNames.Length; paramIndex++)
            {
                SplitAndAdd(functionCallParams.StructuresQueryParams, functionCallParams.ParamNames[paramIndex], functionCallParams.ParamValues[paramIndex]);
            }

            // When there are no names, or every name is blank, a single AllValues/AllValues pair
            // is added so the list is never left empty.
            if (functionCallParams.StructuresQueryParams.Count == 0)
            {
                functionCallParams.StructuresQueryParams.Add(new KeyValuePair<string, object>(NewFunctionHelpers.AllValues, NewFunctionHelpers.AllValues));
            }
        }
    }

    [DataContract]
    public class FunctionDataResponse : ISafeJsonValues
    {
        [DataMember(Name = "query_results")]
        public FunctionDataQueryResults QueryResults { get; set; }

        /// <summary>
        /// Null-safe, so a response that arrived without query_results decodes without error.
        /// </summary>
        public void DoDecode()
        {
            QueryResults?.DoDecode();
        }

        /// <summary>
        /// Gives callers a response whose result list is empty rather than null.
        /// </summary>
        public static FunctionDataResponse CreateEmpty() =>
            new FunctionDataResponse()
            {
                QueryResults = new FunctionDataQueryResults()
            };
    }

    [DataContract]
    public class FunctionDataQueryResultError
    {
        [DataMember(Name = "Msg")]
        public string Msg { get; set; }
    }

    [DataContract]
    public class FunctionDataQueryResult : ISafeJsonValues
    {
        [DataMember(Name = "res")]
        public FunctionDataQueryResultEntries Res { get; set; }

        [DataMember(Name = "client_key")]
        public string ClientKey { get; set; }

        [DataMember(Name = "error")]
        public FunctionDataQueryResultError QueryError { get; set; }

        [DataMember(Name = "server_errors")]
        public List<DotNetModels.Functions.FunctionDataQueryResultServerError> ServerErrors { get; set; }

        [DataMember(Name = "performance")]
        public Performance.RequestPerformanceSummary Performance { get; set; }

        /// <summary>
        /// Only ClientKey is decoded. Res entries, errors and performance data are left as
        /// received.
        /// </summary>
        public void DoDecode()
        {
            ClientKey = ClientKey.HtmlDecode();
        }
    }

    [DataContract]
    public class FunctionDataQueryResultEntry : ISafeJsonValues
    {
        [DataMember(Name = "k")]
        public List<object> Key { get; set; }

        [DataMember(Name = "v")]
        public object Value { get; set; }

        [DataMember(Name = "error_code")]
        public string ErrorCode { get; set; }

        public string AllKeys => Key.IsNullOrEmpty() ? "" : new StringBuilder(string.Join("_", Key)).ToString().HtmlDecode();

        /// <summary>
        /// A no-op, so decoding an entry list changes nothing.
        /// </summary>
        public void DoDecode() { }
    }

    [DataContract]
    public class FunctionDataQueryResultEntries : List<FunctionDataQueryResultEntry>, ISafeJsonValues
    {
        public void DoDecode() => ForEach(a => a.DoDecode());
    }

    /// <summary>
    /// Carries no DataContract attribute, unlike the entry list. It is read as the "query_results"
    /// member of FunctionDataResponse.
    /// </summary>
    public class FunctionDataQueryResults : List<FunctionDataQueryResult>, ISafeJsonValues
    {
        public void DoDecode() => ForEach(a => a.DoDecode());
    }
}
