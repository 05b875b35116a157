/*
 * Parses a metric response body into lookups by client key. Parse never throws on malformed JSON:
 * blank input, invalid JSON or a non-object root all return an empty instance. Each query_results
 * entry records its client key as answered, its first non-empty error code, and its unreached
 * global filters. ErrorCode then prefers the top-level code over the first per-query code.
 * StringOf turns every read token into a string or null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddinInterfaces.Models.Functions
{
    // Per-query error outcome of a metric response body: error codes per client key, the first query error code,
    // the top-level error code, unreached global filters per client key, the client keys of the queries that ran,
    // and the metric-level envelope (status / source_warning / drill_down_enabled / updated_at).
    public class MetricResponseDetails
    {
        public Dictionary<string, string> ErrorCodeByClientKey { get; } = new Dictionary<string, string>();
        public Dictionary<string, List<string>> UnreachedFiltersByClientKey { get; } =
            new Dictionary<string, List<string>>();
        // client keys of every query_results entry in the response body
        public HashSet<string> AnsweredClientKeys { get; } = new HashSet<string>();
        public MetricInfo Info { get; private set; }
        public string TopLevelErrorCode { get; private set; }
        public string FirstQueryErrorCode { get; private set; }
        /// <summary>
        /// Example: a top-level code "E1" wins over any query code; with no top-level code, the
        /// first query's code is used.
        /// </summary>
        public string ErrorCode => string.IsNullOrEmpty(TopLevelErrorCode) ? FirstQueryErrorCode : TopLevelErrorCode;
        public string ErrorCodeFor(string clientKey) => clientKey != null && ErrorCodeByClientKey.TryGetValue(clientKey, out var code) ? code : null;

        public static MetricResponseDetails Parse(string json)
        {
            var result = new MetricResponseDetails();
            // The returned instance keeps its empty collections and null codes.
            if (string.IsNullOrWhiteSpace(json)) { return result; }
            JObject root;
            try
            {
                // Date parsing is turned off so values like updated_at keep their raw text instead
                // of being converted to DateTime.
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                {
                    root = JToken.ReadFrom(reader) as JObject;
                }
            }
            catch (JsonException)
            {
                return result;
            }
            if (root == null) { return result; }
            result.TopLevelErrorCode = StringOf(root["error_code"]);
            if (root["metric_info"] is JObject metricInfo)
            {
                result.Info = new MetricInfo
                {
                    Status = StringOf(metricInfo["status"]),
                    SourceWarning = StringOf(metricInfo["source_warning"]),
                    DrillDownEnabled = metricInfo["drill_down_enabled"]?.Type == JTokenType.Boolean ? (bool?)metricInfo["drill_down_enabled"] : null,
                    UpdatedAt = StringOf(metricInfo["updated_at"])
                };
            }
            if (root["query_results"] is JArray queryResults)
            {
                foreach (var query in queryResults.OfType<JObject>())
                {
                    // A missing or null client_key becomes the empty string, so keyless queries
                    // share one entry and a later one overwrites an earlier one's code.
                    var clientKey = StringOf(query["client_key"]) ?? string.Empty;
                    result.AnsweredClientKeys.Add(clientKey);
                    var errorCode = StringOf((query["error"] as JObject)?["error_code"]);
                    // The nested error.error_code takes priority; otherwise the first non-empty
                    // error_code in server_errors is used.
                    var code = !string.IsNullOrEmpty(errorCode)
                               ? errorCode
                               : ((query["server_errors"] as JArray)?.OfType<JObject>().Select(e => StringOf(e["error_code"])).FirstOrDefault(c => !string.IsNullOrEmpty(c)));
                    if (!string.IsNullOrEmpty(code))
                    {
                        result.ErrorCodeByClientKey[clientKey] = code;
                        // Set only once, so it holds the code of the earliest failing query in
                        // array order.
                        if (result.FirstQueryErrorCode == null) { result.FirstQueryErrorCode = code; }
                    }
                    // Null or empty filter names are dropped, and a key gets an entry only when at
                    // least one name remains.
                    var unreached = (query["unreached_global_filters"] as JArray)?.Select(StringOf).Where(f => !string.IsNullOrEmpty(f)).ToList();
                    if (unreached != null && unreached.Count > 0)
                    {
                        result.UnreachedFiltersByClientKey[clientKey] = unreached;
                    }
                }
            }
            return result;
        }

        private static string StringOf(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null) { return null; }
            // Non-string tokens are rendered as text; for example, the number 42 becomes "42".
            return token.Type == JTokenType.String ? (string)token : token.ToString();
        }
    }
}
