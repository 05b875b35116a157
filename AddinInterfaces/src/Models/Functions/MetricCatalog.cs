/*
 * Turns a JSON widget list into a WidgetSchemas collection without throwing on bad input: blank
 * text, malformed JSON or a body with no row array give an empty collection. Each object row with
 * a readable id becomes one WidgetSchema. The helpers StringOf, LongOf, TryReadId and Ids pull
 * typed values and leave a field null, unset or empty when its JSON type does not fit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddinInterfaces.Models.Functions
{
    /// <summary>
    /// Reads a backend widget list body (rows under "results", or a bare array of rows)
    /// into the client's metric widget schemas.
    /// </summary>
    public static class MetricCatalog
    {
        /// <summary>The kind values a metric widget row carries as "kind".</summary>
        public const string BaseKind = "BASE";
        public const string CalculatedKind = "CALC";

        public static WidgetSchemas ParseSchemas(string json)
        {
            var schemas = new WidgetSchemas();
            if (string.IsNullOrWhiteSpace(json)) return schemas;

            // Date strings are kept as text rather than parsed into dates.
            JToken root;
            try
            {
                // Without DateParseHandling.None, Json.NET would turn ISO date text such as
                // updated_at into Date tokens, and StringOf, which accepts only String tokens,
                // would drop it.
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
                    root = JToken.ReadFrom(reader);
            }
            catch (JsonException)
            {
                return schemas;
            }
            // A bare array body works too.
            JArray results = root as JArray ?? (root as JObject)?["results"] as JArray;
            if (results == null) return schemas;

            // Entries that are not objects are skipped, as are rows whose id is missing or
            // unreadable.
            foreach (var row in results.OfType<JObject>())
            {
                if (!TryReadId(row["id"], out int id)) continue;

                var schema = new WidgetSchema
                {
                    Id = id,
                    Name = StringOf(row["name"]) ?? string.Empty,
                    MetricKind = StringOf(row["kind"]),
                    MetricSourceTemplateId = TryReadId(row["template"], out int t) ? t : (int?)null,
                    MetricOperandIds = Ids(row["base_metrics"] as JArray),
                    MetricFormula = StringOf((row["configuration"] as JObject)?["presented_formula"]),
                    MetricNumberFormat = StringOf((row["configuration"] as JObject)?["format"]),
                    // The value field comes either as an object with an id or as the id itself.
                    MetricValueFieldId = TryReadId((row["value_field"] as JObject)?["id"] ?? row["value_field"], out int vf)
                        ? vf : (int?)null,
                    MetricDimensions =
                        ((row["dimensions"] as JArray)?.OfType<JObject>().Select(d => StringOf(d["name"]))
                             .Where(n => !string.IsNullOrEmpty(n)).ToList()) ?? new List<string>(),
                    MetricUpdatedAt = StringOf(row["updated_at"]),
                    MetricDataVersion = LongOf(row["data_version"])
                };
                schemas.Add(schema);
            }
            return schemas;
        }

        private static List<int> Ids(JArray array)
        {
            var ids = new List<int>();
            if (array == null) return ids;
            foreach (var item in array)
            {
                if (TryReadId(item, out int id)) ids.Add(id);
            }
            return ids;
        }

        private static string StringOf(JToken token)
        {
            // Nothing is converted: a number under "name" yields null, so Name falls back to empty
            // text.
            return token?.Type == JTokenType.String ? (string)token : null;
        }

        private static long? LongOf(JToken token)
        {
            // Only Integer tokens held as long count; Json.NET keeps an integer too large for long
            // as BigInteger, which also gives null.
            return token?.Type == JTokenType.Integer && token is JValue v && v.Value is long l
                ? (long?)l : null;
        }

        private static bool TryReadId(JToken token, out int id)
        {
            id = 0;
            if (token == null) return false;
            if (token.Type == JTokenType.Integer)
                return int.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
            // Numeric text such as "42" or " 42 " is accepted, since NumberStyles.Integer allows
            // surrounding whitespace and a sign; 42.5, true or objects are rejected.
            return token.Type == JTokenType.String
                   && int.TryParse((string)token, NumberStyles.Integer, CultureInfo.InvariantCulture, out id);
        }
    }
}
