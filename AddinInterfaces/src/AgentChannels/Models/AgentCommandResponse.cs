/*
 * JSON shape of every response to an agent command, with factory methods for each status. Progress
 * and Running responses set Final to false, while Done, Failed and Cancelled responses set it to
 * true, so a reader can treat Final as the end of a request's stream. Status and ErrorCode are
 * written through StringEnumConverter, which uses the EnumMember wire names such as "done" or
 * "timeout". FileName, ErrorCode, ErrorMessage and Data are dropped from the JSON when null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace AddinInterfaces.AgentChannels.Models
{
    public class AgentCommandResponse
    {
        [JsonProperty("requestId")]
        public string RequestId { get; set; }

        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AgentCommandStatus Status { get; set; }

        /// <summary>
        /// Ordering number for responses to one request. It is supplied by the caller of each
        /// factory, except Running, which always uses 0.
        /// </summary>
        [JsonProperty("sequence")]
        public int Sequence { get; set; }

        [JsonProperty("final")]
        public bool Final { get; set; }

        [JsonProperty("errorCode", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public AgentErrorCode? ErrorCode { get; set; }

        [JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        [JsonProperty("commandId")]
        public string CommandId { get; set; }

        [JsonProperty("fileName", NullValueHandling = NullValueHandling.Ignore)]
        public string FileName { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public object Data { get; set; }

        /// <summary>
        /// Stamped with the UTC time at construction, not at serialization, so a response built
        /// early and sent late carries the earlier time.
        /// </summary>
        [JsonProperty("serverTimestamp")]
        public DateTime ServerTimestamp { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Intermediate update: Final stays false, so the request remains open for further
        /// responses.
        /// </summary>
        public static AgentCommandResponse Progress(string requestId, string commandId, string fileName, int sequence, object data)
        {
            return new AgentCommandResponse
            {
                RequestId = requestId, CommandId = commandId, FileName = fileName,
                Status = AgentCommandStatus.Progress, Sequence = sequence, Final = false, Data = data
            };
        }

        /// <summary>
        /// Successful terminal response; Final is true and the result travels in Data.
        /// </summary>
        public static AgentCommandResponse Done(string requestId, string commandId, string fileName, int sequence, object data)
        {
            return new AgentCommandResponse
            {
                RequestId = requestId, CommandId = commandId, FileName = fileName,
                Status = AgentCommandStatus.Done, Sequence = sequence, Final = true, Data = data
            };
        }

        /// <summary>
        /// Terminal failure carrying an error code and message; Data is optional extra detail and
        /// is dropped from JSON when null.
        /// </summary>
        public static AgentCommandResponse Failed(string requestId, string commandId, string fileName, int sequence,
            AgentErrorCode code, string message, object data = null)
        {
            return new AgentCommandResponse
            {
                RequestId = requestId, CommandId = commandId, FileName = fileName,
                Status = AgentCommandStatus.Failed, Sequence = sequence, Final = true,
                ErrorCode = code, ErrorMessage = message, Data = data
            };
        }

        /// <summary>
        /// Terminal response whose ErrorCode is fixed to Cancelled; ErrorMessage and Data stay
        /// null, so neither appears in the JSON.
        /// </summary>
        public static AgentCommandResponse Cancelled(string requestId, string commandId, string fileName, int sequence)
        {
            return new AgentCommandResponse
            {
                RequestId = requestId, CommandId = commandId, FileName = fileName,
                Status = AgentCommandStatus.Cancelled, Sequence = sequence, Final = true,
                ErrorCode = AgentErrorCode.Cancelled
            };
        }

        /// <summary>
        /// Signals that execution has begun: Sequence 0, not final, and no data.
        /// </summary>
        public static AgentCommandResponse Running(string requestId, string commandId, string fileName)
        {
            return new AgentCommandResponse
            {
                RequestId = requestId, CommandId = commandId, FileName = fileName,
                Status = AgentCommandStatus.Running, Sequence = 0, Final = false
            };
        }
    }
}
