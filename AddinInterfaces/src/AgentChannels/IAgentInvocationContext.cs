using System.Collections.Generic;

namespace AddinInterfaces.AgentChannels
{
    public interface IAgentInvocationContext
    {
        string RequestId { get; }
        string Transport { get; }

        /// <summary>Identity from the origin (pipe client PID); non-null only when the transport can establish one.</summary>
        string Principal { get; }

        /// <summary>
        /// Holds string values only; handlers parse any numbers themselves.
        /// </summary>
        Dictionary<string, string> Params { get; }

        /// <summary>
        /// Set by the handler to the payload returned in the final response.
        /// </summary>
        object Result { get; set; }
        IProgressSink Progress { get; }
    }
}
