/*
 * Exception for a missing or invalid agent parameter: ParamName keeps the key, and the message
 * embeds it with a reason that defaults to "value is missing or empty".
 */
using System;

namespace AddinInterfaces.AgentChannels
{
    public class AgentRequiredParamException : Exception
    {
        public string ParamName { get; }

        public AgentRequiredParamException(string paramName, string reason)
            : base($"Missing or invalid required param '{paramName}': {reason}")
        {
            ParamName = paramName;
        }

        public AgentRequiredParamException(string paramName)
            : this(paramName, "value is missing or empty")
        {
        }
    }
}
