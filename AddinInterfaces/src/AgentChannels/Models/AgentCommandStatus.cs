/*
 * Lifecycle states of an agent command. Each EnumMember value gives the lowercase wire name
 * written for AgentCommandResponse.Status.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.AgentChannels.Models
{
    public enum AgentCommandStatus
    {
        [EnumMember(Value = "queued")]
        Queued = 0,

        [EnumMember(Value = "running")]
        Running = 1,

        [EnumMember(Value = "progress")]
        Progress = 2,

        [EnumMember(Value = "done")]
        Done = 3,

        [EnumMember(Value = "failed")]
        Failed = 4,

        [EnumMember(Value = "cancelled")]
        Cancelled = 5
    }
}
