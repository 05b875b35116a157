/*
 * JSON description of where a command's input comes from. Type names the kind of source. Of the
 * optional fields, the sheet and cell address or one of the numeric ids apply, each dropped from
 * JSON when null. An optional label goes with them.
 */
using Newtonsoft.Json;

namespace AddinInterfaces.AgentChannels.Models
{
    public class AgentCommandSource
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("sheet", NullValueHandling = NullValueHandling.Ignore)]
        public string Sheet { get; set; }

        [JsonProperty("address", NullValueHandling = NullValueHandling.Ignore)]
        public string Address { get; set; }

        [JsonProperty("functionId", NullValueHandling = NullValueHandling.Ignore)]
        public int? FunctionId { get; set; }

        [JsonProperty("metricId", NullValueHandling = NullValueHandling.Ignore)]
        public int? MetricId { get; set; }

        [JsonProperty("dynamicRangeId", NullValueHandling = NullValueHandling.Ignore)]
        public int? DynamicRangeId { get; set; }

        [JsonProperty("excelTableId", NullValueHandling = NullValueHandling.Ignore)]
        public int? ExcelTableId { get; set; }

        [JsonProperty("fileboxId", NullValueHandling = NullValueHandling.Ignore)]
        public int? FileboxId { get; set; }

        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }
    }

    /// <summary>
    /// Known values for AgentCommandSource.Type, as exact lowercase snake_case strings, each paired
    /// with the id field its name matches, such as excel_table with ExcelTableId.
    /// </summary>
    public static class AgentCommandSourceTypes
    {
        public const string DrGetRef = "dr_get_ref";
        public const string DrMetricRef = "dr_metric_ref";
        public const string DynamicRange = "dynamic_range";
        public const string ExcelTable = "excel_table";
        public const string FileboxRef = "filebox_ref";
    }
}
