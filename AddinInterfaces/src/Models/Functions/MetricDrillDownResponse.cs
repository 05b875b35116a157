/*
 * Turns a drill-down response body into a list of MetricDrillDownOperand values and, through the
 * out parameter, a reason when the body as a whole can't be used. Parse accepts a bare object, an
 * array of entries keyed by operand id, or a plain array of rows. RowSetOf appends a schema
 * trailer object to each entry's row array, and TrailerOf, ValueColumnOf and Operand read the
 * schema back from that trailer. Entries in a positional or schemaless shape are kept with
 * Unusable set and an empty body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talvezo.DotNet.Models;
using AddinInterfaces.Models.Errors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace AddinInterfaces.Models.Functions
{
    public static class MetricDrillDownResponse
    {
        public const string OperandIdKey = "operand_metric_id";
        public const string OperandNameKey = "operand_name";
        public const string OperandRowsKey = "rows";
        public const string FieldsKey = "fields";
        public const string EmptyFieldsKey = "empty_fields";
        public const string ValueFieldKey = "value_field";
        public const string TruncatedKey = "truncated";
        public const string ErrorCodeKey = "error_code";
        public const string ErrorKey = "error";
        public const string MessageKey = "Msg";
        public const string DefaultValueColumn = "value";
        public const string PositionalRejection = "an entry in the pre-#8431 positional shape (plain field names or array rows)";
        public const string SchemalessRejection = "an entry whose rows carry no schema (no fields array, no trailer)";
        /// <summary>
        /// True when the code isn't in MetricErrorCatalog or is INTERNAL_ERROR in any casing, so
        /// every other listed code counts as specific.
        /// </summary>
        public static bool IsGenericFailure(string code) => !MetricErrorCatalog.IsListed(code) || string.Equals(code, "INTERNAL_ERROR", StringComparison.OrdinalIgnoreCase);
        public static List<MetricDrillDownOperand> Parse(string content) => Parse(content, out _);
        /// <summary>
        /// An empty list with a rejection marks a body-wide failure; per-entry problems leave
        /// rejection null and go in each operand's Unusable.
        /// </summary>
        public static List<MetricDrillDownOperand> Parse(string content, out string rejection)
        {
            rejection = null;
            var result = new List<MetricDrillDownOperand>();
            var root = ReadJson(content);
            if (root is null)
            {
                rejection = "not a JSON body";
                return result;
            }
            // A bare object without an operand id becomes one anonymous operand; one with an id is
            // wrapped in an array and handled like a one-entry list.
            if (root is JObject bareOperand)
            {
                if (!HasOperandId(bareOperand))
                {
                    rejection = UnusableEntryReason(bareOperand);
                    if (rejection is not null)
                        return result;
                    var bareRows = RowSetOf(bareOperand);
                    if (bareRows is not null)
                        result.Add(Operand(null, null, bareRows, bareOperand));
                    else
                        rejection = "an object without rows";
                    return result;
                }
                root = new JArray(bareOperand);
            }
            if (root is not JArray array)
            {
                rejection = "neither an array nor an object";
                return result;
            }
            // Any non-null id value makes an entry identified, even one ReadInt can't parse, so
            // such an operand ends up with a null OperandMetricId.
            var identified = array.Count(t => t is JObject holder && HasOperandId(holder));
            if (identified > 0 && identified != array.Count)
            {
                rejection = "an array mixing operand entries and rows";
                return result;
            }
            // With no ids at all, the whole array, including any trailer already at its end,
            // becomes the body of one anonymous operand.
            if (identified == 0)
            {
                result.Add(Operand(null, null, array, null));
                return result;
            }
            foreach (var holder in array.OfType<JObject>())
            {
                var unusable = UnusableEntryReason(holder);
                var id = ReadInt(holder[OperandIdKey]);
                var name = holder[OperandNameKey]?.Type == JTokenType.String ? (string)holder[OperandNameKey] : null;
                // Unusable entries get an empty body so their rows are never read; a usable entry
                // without a rows array also gets an empty body.
                var body = unusable is null ? RowSetOf(holder) ?? new JArray() : new JArray();
                var operand = Operand(id, name, body, holder);
                operand.Unusable = unusable;
                result.Add(operand);
            }
            return result;
        }
        public static string ValueColumnOf(JArray body) => ValueColumnOf(body, null);
        /// <summary>
        /// Tries the trailer's value_field name, then a field or empty field whose id equals
        /// valueFieldId, then a field named value in any casing, then the only numeric field. For
        /// example, amount (float) and region (string) give amount; two numeric fields fall back to
        /// value.
        /// </summary>
        public static string ValueColumnOf(JArray body, int? valueFieldId)
        {
            var trailer = TrailerOf(body);
            if (trailer?[ValueFieldKey] is JObject { } declaredValueField && declaredValueField["name"] is { Type: JTokenType.String } valueFieldName && !string.IsNullOrWhiteSpace((string)valueFieldName))
                return (string)valueFieldName;
            var fields = (trailer?[FieldsKey] as JArray)?.OfType<JObject>().ToList() ?? new List<JObject>();
            if (valueFieldId is { } metricValueFieldId)
            {
                var byMetricId = fields.Concat((trailer?[EmptyFieldsKey] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
                    .FirstOrDefault(f => ReadInt(f["id"]) is { } fieldId && fieldId == metricValueFieldId && f["name"]?.Type == JTokenType.String);
                if (byMetricId is not null)
                    return (string)byMetricId["name"];
            }
            var byConvention = fields.FirstOrDefault(f => string.Equals((string)f["name"], DefaultValueColumn, StringComparison.OrdinalIgnoreCase));
            if (byConvention is not null)
                return (string)byConvention["name"];
            var soleNumeric = fields.Where(f => Talvezo.DotNet.Models.Types.IsFloat((string)f["type"]) || Talvezo.DotNet.Models.Types.IsInteger((string)f["type"])).Take(2).ToList();
            return soleNumeric.Count == 1 ? (string)soleNumeric[0]["name"] ?? DefaultValueColumn : DefaultValueColumn;
        }
        static MetricDrillDownOperand Operand(int? id, string name, JArray body, JObject holder)
        {
            var trailer = TrailerOf(body);
            // The holder's truncated flag wins over the trailer's; only a JSON boolean true sets
            // Truncated, so the string "true" does not.
            var truncated = holder?[TruncatedKey] ?? trailer?[TruncatedKey];
            return new MetricDrillDownOperand
            {
                OperandMetricId = id,
                OperandName = name,
                Body = body,
                ValueColumn = ValueColumnOf(body),
                Error = ErrorOf(holder?[ErrorKey]),
                ErrorCode = StringOf(holder?[ErrorCodeKey]) ?? StringOf(trailer?[ErrorCodeKey]),
                Truncated = truncated is { Type: JTokenType.Boolean } && (bool)truncated,
            };
        }
        /// <summary>
        /// An object with content gives its error_code and Msg; a non-blank string gives a trimmed
        /// message; true gives an empty error; false, {} or anything else gives null.
        /// </summary>
        static MetricDrillDownOperandError ErrorOf(JToken error) => error?.Type switch
        {
            JTokenType.Object when error.HasValues => new MetricDrillDownOperandError { Code = StringOf(error[ErrorCodeKey]), Message = StringOf(error[MessageKey]) },
            JTokenType.String when StringOf(error) != null => new MetricDrillDownOperandError { Message = ((string)error).Trim() },
            JTokenType.Boolean when (bool)error => new MetricDrillDownOperandError(),
            _ => null,
        };
        static JToken ReadJson(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return null;
            try
            {
                using var reader = new JsonTextReader(new StringReader(content)) { DateParseHandling = DateParseHandling.None };
                return JToken.ReadFrom(reader);
            }
            catch (JsonException)
            {
                // Malformed JSON returns null just like a blank body, which Parse reports as not a
                // JSON body.
                return null;
            }
        }
        static bool HasOperandId(JObject o) => o[OperandIdKey] is { } id && id.Type != JTokenType.Null;
        static string UnusableEntryReason(JObject holder)
        {
            if (IsPositional(holder))
                return PositionalRejection;
            if (IsSchemaless(holder))
                return SchemalessRejection;
            return null;
        }
        /// <summary>
        /// Positional when the fields array holds any plain string, or otherwise when any row is
        /// itself an array.
        /// </summary>
        static bool IsPositional(JObject holder)
        {
            if (holder[FieldsKey] is not JArray fields || !fields.Any(f => f.Type == JTokenType.String))
                return holder[OperandRowsKey] is JArray rows && rows.Any(r => r.Type == JTokenType.Array);
            return true;
        }
        /// <summary>
        /// Empty rows are never schemaless; non-empty rows are only when there is neither a fields
        /// array nor a trailer.
        /// </summary>
        static bool IsSchemaless(JObject holder) => holder[OperandRowsKey] is JArray rows && rows.Count > 0 && holder[FieldsKey] is not JArray && TrailerOf(rows) is null;
        /// <summary>
        /// Appends the trailer to the holder's own rows array; rows that already end in a trailer
        /// are returned unchanged, so a second call adds nothing.
        /// </summary>
        static JArray RowSetOf(JObject holder)
        {
            if (holder[OperandRowsKey] is not JArray rows)
                return null;
            if (holder[FieldsKey] is JArray fields && TrailerOf(rows) is null)
                rows.Add(TrailerFor(fields, holder));
            return rows;
        }
        /// <summary>
        /// Deep copies keep the trailer's tokens separate from those still attached to the holder.
        /// </summary>
        static JObject TrailerFor(JArray fields, JObject holder)
        {
            var trailer = new JObject
            {
                [FieldsKey] = fields.DeepClone(),
                [EmptyFieldsKey] = holder[EmptyFieldsKey]?.DeepClone() ?? new JArray(),
            };
            if (holder[ValueFieldKey] is { } declaredValueField)
                trailer[ValueFieldKey] = declaredValueField.DeepClone();
            return trailer;
        }
        /// <summary>
        /// Only a last element that is an object with a fields array counts as the trailer.
        /// </summary>
        static JObject TrailerOf(JArray body) => body?.LastOrDefault() is JObject last && last[FieldsKey] is JArray ? last : null;
        static string StringOf(JToken token) => token is { Type: JTokenType.String } && !string.IsNullOrWhiteSpace((string)token) ? (string)token : null;
        /// <summary>
        /// Accepts JSON integers and strings int.TryParse reads, such as "42"; floats and
        /// everything else give null.
        /// </summary>
        static int? ReadInt(JToken token) => token switch
        {
            { Type: JTokenType.Integer } => (int)token,
            { Type: JTokenType.String } when int.TryParse((string)token, out var parsed) => parsed,
            _ => null,
        };
    }
}
