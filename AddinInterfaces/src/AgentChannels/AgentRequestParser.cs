using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AddinInterfaces.AgentChannels.Models;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Parses the raw <c>agent/command.json</c> body into an <see cref="AgentCommandRequest"/>.
    /// </summary>
    public static class AgentRequestParser
    {
        /// <summary>
        /// Parses the raw command.json body. Throws <see cref="JsonReaderException"/> for malformed JSON.
        /// For non-object <c>params</c> (scalar/array) the result gets params = {} plus a
        /// <paramref name="coercionError"/> the caller turns into an error response.
        /// </summary>
        public static AgentCommandRequest Parse(string json, out string coercionError)
        {
            coercionError = null;
            // Throws JsonReaderException on malformed JSON, and also throws when the root is valid
            // JSON but not an object.
            var root = JObject.Parse(json);

            var request = new AgentCommandRequest
            {
                RequestId = (string)root["requestId"],
                FileName = (string)root["fileName"],
                CommandId = (string)root["commandId"],
                Params = new System.Collections.Generic.Dictionary<string, string>(),
            };

            var timeout = root["timeoutMs"];
            // A fractional timeout is rounded half away from zero, so 1500.5 becomes 1501; other
            // token types leave TimeoutMs unset.
            if (timeout != null && (timeout.Type == JTokenType.Integer || timeout.Type == JTokenType.Float))
            {
                var d = Math.Round((double)timeout, MidpointRounding.AwayFromZero);
                // Clamps values before the cast, because casting an out-of-range double to int has
                // no defined result; 1e12 becomes int.MaxValue.
                request.TimeoutMs = d >= int.MaxValue ? int.MaxValue : d <= int.MinValue ? int.MinValue : (int)d;
            }

            var client = root["clientTimestamp"];
            // Newtonsoft may already turn ISO strings into Date tokens during parsing, so both
            // token types are handled.
            if (client != null && client.Type == JTokenType.Date)
            {
                request.ClientTimestamp = (DateTime)client;
            }
            else if (client != null && client.Type == JTokenType.String)
            {
                // Tolerate an ISO-8601 string timestamp instead of silently dropping the staleness signal.
                if (DateTime.TryParse((string)client, out var parsedTimestamp))
                    request.ClientTimestamp = parsedTimestamp;
            }

            // Params stays a non-null map even when coercion fails; the caller must check
            // coercionError itself.
            request.Params = CoerceParamsToken(root["params"], out coercionError);
            return request;
        }

        /// <summary>
        /// Coerces the raw <c>params</c> token — any type — to the string-keyed param map. Object
        /// params coerce per-value via <see cref="CoerceParams"/>; any other non-null token
        /// becomes an empty map with a <paramref name="coercionError"/>.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> CoerceParamsToken(JToken paramsToken, out string coercionError)
        {
            coercionError = null;
            // Both a missing params and a JSON null go on to CoerceParams and come back as an
            // empty map with no error.
            if (paramsToken != null && paramsToken.Type != JTokenType.Null && !(paramsToken is JObject))
            {
                coercionError = "'params' must be an object (got " + paramsToken.Type.ToString().ToLowerInvariant() + ")";
                return new System.Collections.Generic.Dictionary<string, string>();
            }
            return CoerceParams(paramsToken as JObject, out coercionError);
        }

        /// <summary>
        /// Coerces the raw <c>params</c> JSON object to the string-keyed param map. Nested composite
        /// values (array/object) are a contract violation: they stop the coercion and return the map
        /// built so far plus a <paramref name="coercionError"/>.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> CoerceParams(JObject paramsObj, out string coercionError)
        {
            coercionError = null;
            var map = new System.Collections.Generic.Dictionary<string, string>();
            if (paramsObj == null)
            {
                return map;
            }

            foreach (var kv in paramsObj)
            {
                var value = kv.Value;
                // A literal null param is ABSENT: never coerced to the "null" string.
                if (value == null || value.Type == JTokenType.Null)
                {
                    continue;
                }
                if (value.Type == JTokenType.Array || value.Type == JTokenType.Object)
                {
                    coercionError = "param '" + kv.Key + "' must be a scalar value (got "
                                    + value.Type.ToString().ToLowerInvariant() + ")";
                    // Keys read before the bad value stay in the returned map, so callers must act
                    // on the error, not on whether the map is empty.
                    return map;
                }
                map[kv.Key] = CoerceScalar(value);
            }

            return map;
        }

        /// <summary>
        /// Param value coercion rule: strings pass through; booleans become lowercase
        /// (true/false); dates become ISO-8601 round-trip ("o"); everything else uses the
        /// unindented JSON text of the token.
        /// </summary>
        public static string CoerceScalar(JToken v)
        {
            switch (v.Type)
            {
                case JTokenType.String:
                    return (string)v;
                case JTokenType.Boolean:
                    return (bool)v ? "true" : "false";
                case JTokenType.Date:
                    // Round-trip format keeps the DateTimeKind, so the text can be parsed back
                    // without changing the instant.
                    return ((DateTime)v).ToString("o");
                default:
                    // Numbers come out as JSON text, so 1.0 stays "1.0" and does not collapse to
                    // "1".
                    return v.ToString(Formatting.None);
            }
        }
    }
}
