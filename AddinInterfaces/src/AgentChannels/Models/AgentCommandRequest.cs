/*
 * JSON shape of an incoming agent command request, addressed by request id, file name and command
 * id, with string parameters. TimeoutMs and ClientTimestamp are nullable and are left out of
 * serialized output when unset.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AddinInterfaces.AgentChannels.Models
{
    public class AgentCommandRequest
    {
        [JsonProperty("requestId")]
        public string RequestId { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("commandId")]
        public string CommandId { get; set; }

        [JsonProperty("timeoutMs", NullValueHandling = NullValueHandling.Ignore)]
        public int? TimeoutMs { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so a request built in code has a usable Params without
        /// extra setup.
        /// </summary>
        [JsonProperty("params")]
        public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();

        [JsonProperty("clientTimestamp", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ClientTimestamp { get; set; }
    }
}
