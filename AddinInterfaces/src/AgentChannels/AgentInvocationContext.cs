using System;
using System.Collections.Generic;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Holds one agent request's identity and params; everything is fixed at construction except
    /// Result, which handlers fill in.
    /// </summary>
    public class AgentInvocationContext : IAgentInvocationContext
    {
        public string RequestId { get; }
        public string Transport { get; }
        public string Principal { get; }
        public Dictionary<string, string> Params { get; }

        // Mutable: handlers populate this in-process.
        public object Result { get; set; }

        // Push-channel progress sink (null when the connection can't accept pushes; handlers SHOULD tolerate
        // null).
        public IProgressSink Progress { get; }

        public AgentInvocationContext(string requestId, string transport, string principal, Dictionary<string, string> @params, IProgressSink progress)
        {
            RequestId = requestId;
            Transport = transport;
            Principal = principal;
            // A null map becomes an empty one, so the AgentParams readers only ever see missing
            // keys, never a null Params.
            Params = @params ?? new Dictionary<string, string>();
            Progress = progress;
        }
    }
}
