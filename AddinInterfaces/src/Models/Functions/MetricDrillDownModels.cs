using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils;
using Newtonsoft.Json.Linq;

namespace AddinInterfaces.Models.Functions
{
    /// <summary>
    /// The VIEW DETAILS drill levels.
    /// </summary>
    public static class MetricDrillLevel
    {
        public const string Metric = "metric";
        public const string Raw = "raw";

        public static bool IsKnown(string level)
        {
            // Comparison ignores case; null or any other text is not known.
            return string.Equals(level, Metric, StringComparison.OrdinalIgnoreCase)
                || string.Equals(level, Raw, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Unknown callers default to the metric level.</summary>
        public static string Normalize(string level)
        {
            // Null, blank or unrecognised levels all become Metric, so the request always carries
            // one of the two known levels.
            return string.Equals(level, Raw, StringComparison.OrdinalIgnoreCase) ? Raw : Metric;
        }
    }

    /// <summary>
    /// One filter axis of a drill request.
    /// </summary>
    [DataContract]
    public class MetricDrillDownField
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>The values the axis filters by.</summary>
        [DataMember(Name = "values")]
        public List<object> Values { get; set; } = new List<object>();
    }

    /// <summary>
    /// Body of a metric drill request.
    /// </summary>
    [DataContract]
    public class MetricDrillDownRequest
    {
        [DataMember(Name = "level")]
        public string Level { get; set; }

        [DataMember(Name = "agg_type")]
        public string AggType { get; set; }
        /// <summary>
        /// Newtonsoft.Json calls these ShouldSerialize methods, so blank optional fields are left
        /// out of the body rather than sent empty.
        /// </summary>
        public bool ShouldSerializeAggType() => !string.IsNullOrWhiteSpace(AggType);

        [DataMember(Name = "frame_date_filter_reference_date")]
        public long? FrameDateFilterReferenceDate { get; set; }
        public bool ShouldSerializeFrameDateFilterReferenceDate() => FrameDateFilterReferenceDate.HasValue;

        [DataMember(Name = "currency_code")]
        public string CurrencyCode { get; set; }
        public bool ShouldSerializeCurrencyCode() => !string.IsNullOrWhiteSpace(CurrencyCode);

        /// <summary>
        /// The requested output format, such as <see cref="CsvFormat"/>; omitted when blank.
        /// </summary>
        [DataMember(Name = "format")]
        public string Format { get; set; }
        public bool ShouldSerializeFormat() => !string.IsNullOrWhiteSpace(Format);
        /// <summary>
        /// The only format value defined here; any other non-blank text is still sent as given.
        /// </summary>
        public const string CsvFormat = "csv";

        [DataMember(Name = "fields")]
        public List<MetricDrillDownField> Fields { get; set; } = new List<MetricDrillDownField>();

        [DataMember(Name = "global_filters")]
        public object GlobalFilters { get; set; } = new List<object>();

        public static MetricDrillDownRequest From(
            FunctionDataQuery query,
            string level,
            object globalFilters,
            long? referenceDate,
            string currencyCode)
        {
            var body = new MetricDrillDownRequest
            {
                Level = MetricDrillLevel.Normalize(level),
                AggType = query?.AggType,
                GlobalFilters = globalFilters ?? new List<object>(),
                FrameDateFilterReferenceDate = referenceDate,
                CurrencyCode = currencyCode,
            };

            // Checks Fields but enumerates FieldsToSend, so each field sent is whatever
            // FieldsToSend yields.
            if (query?.Fields != null)
            {
                foreach (var f in query.FieldsToSend)
                {
                    body.Fields.Add(new MetricDrillDownField
                    {
                        Name = f.Name,
                        // Null and blank values travel as the null token.
                        Values = f.Values?.Select(BlankAsNullToken).ToList() ?? new List<object>(),
                    });
                }
            }

            return body;
        }

        private static object BlankAsNullToken(object value)
        {
            // Whitespace-only strings count as blank; other values, including zero and false, are
            // kept unchanged.
            return value != null && !(value is string text && string.IsNullOrWhiteSpace(text)) ? value : DataProcessingExtensions.Null;
        }
    }

    /// <summary>
    /// One drilled request's relayed answer.
    /// </summary>
    public sealed class MetricDrillDownOperand
    {
        /// <summary>
        /// The fetched operand's own metric element id.
        /// </summary>
        public int? OperandMetricId { get; set; }

        /// <summary>
        /// The operand element's display name, when it has one.
        /// </summary>
        public string OperandName { get; set; }

        /// <summary>The resolved query's rows.</summary>
        public JArray Body { get; set; }

        public string ValueColumn { get; set; }

        /// <summary>The error the server answered for this request, if any.</summary>
        public MetricDrillDownOperandError Error { get; set; }

        /// <summary>
        /// The server's error code for this request.
        /// </summary>
        public string ErrorCode { get; set; }

        public bool Truncated { get; set; }

        public string Unusable { get; set; }
    }

    public sealed class MetricDrillDownOperandError
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A drill the server answered with an error, carrying its code when there is one.
    /// </summary>
    public sealed class MetricDrillDownFailedException : InvalidOperationException
    {
        /// <summary>
        /// A fixed marker text, separate from Code, for a drill that fails even though the HTTP
        /// status was 200.
        /// </summary>
        public const string FailedInside200Marker = "metric_drill_failed_inside_200";

        /// <summary>
        /// Code may be null when the server gave no error code; the message is passed to the base
        /// exception.
        /// </summary>
        public MetricDrillDownFailedException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }

    /// <summary>
    /// A drill result that failed, with the failing error code.
    /// </summary>
    public sealed class MetricDrillFailedResult : MultiParamResultHttp
    {
        public string ErrorCode { get; set; }
    }
}
