/*
 * Describes a function-results response as a data contract. A key names the function, its version
 * and the filters hash. Two lists of per-client-key result maps hold the results that were found
 * and those that were missing.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.Widgets
{
    // Response model:
    //   { key { function_id, function_version, filters_hash, is_metric? },
    //     client_key_results[]            { client_key, results_map[{ key, value }] },
    //     missing_client_key_results?[]   { client_key, results_map[{ key, value }] } }
    [DataContract]
    public class FunctionResultsData
    {
        [DataMember(Name = "key")]
        public FunctionResultsDataKey Key { get; set; }

        [DataMember(Name = "client_key_results")]
        public List<ClientKeyResults> ClientKeyResults { get; set; } = new List<ClientKeyResults>();

        [DataMember(Name = "missing_client_key_results")]
        public List<ClientKeyResults> MissingClientKeyResults { get; set; } = new List<ClientKeyResults>();
    }

    [DataContract]
    public class FunctionResultsDataKey
    {
        [DataMember(Name = "function_id")]
        public int FunctionId { get; set; }

        [DataMember(Name = "function_version")]
        public long FunctionVersion { get; set; }

        [DataMember(Name = "filters_hash")]
        public string FiltersHash { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, a false flag is left out of serialized output, which
        /// matches the optional is_metric? field; when the field is absent, it reads as false.
        /// </summary>
        [DataMember(Name = "is_metric", EmitDefaultValue = false)]
        public bool IsMetric { get; set; }

        /// <summary>
        /// Joins the id, version and filters hash with underscores and adds a metric_ prefix for
        /// metric keys. For example, id 7, version 3, hash abc and IsMetric true give
        /// metric_7_3_abc.
        /// </summary>
        public override string ToString() =>
            (IsMetric ? "metric_" : "") +
            $"{FunctionId.ToStringOrEmpty()}_{FunctionVersion.ToStringOrEmpty()}_{FiltersHash.ToStringOrEmpty()}";
    }

    [DataContract]
    public class ClientKeyResults
    {
        [DataMember(Name = "client_key")]
        public string ClientKey { get; set; }

        [DataMember(Name = "results_map")]
        public List<KeyResultValue> ResultsMap { get; set; }
    }

    [DataContract]
    public class KeyResultValue
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }

        /// <summary>
        /// Typed as object, so the runtime type of each value depends on the deserializer.
        /// </summary>
        [DataMember(Name = "value")]
        public object Value { get; set; }
    }
}
