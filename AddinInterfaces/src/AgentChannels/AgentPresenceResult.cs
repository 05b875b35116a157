/*
 * Describes whether other users are present, as a state plus their display names. The constructor
 * is private, so results come only from the shared Unknown and Solo instances or from
 * OthersPresent.
 */
using System.Collections.Generic;

namespace AddinInterfaces.AgentChannels
{
    public sealed class AgentPresenceResult
    {
        static readonly string[] Nobody = System.Array.Empty<string>();
        public static readonly AgentPresenceResult Unknown = new AgentPresenceResult(AgentPresenceState.Unknown, Nobody);
        public static readonly AgentPresenceResult Solo = new AgentPresenceResult(AgentPresenceState.Solo, Nobody);

        private AgentPresenceResult(AgentPresenceState state, IReadOnlyList<string> names)
        {
            State = state;
            OtherUserDisplayNames = names;
        }

        public AgentPresenceState State { get; }
        public IReadOnlyList<string> OtherUserDisplayNames { get; }

        /// <summary>
        /// Null or empty names yield the shared Solo instance, so an OthersPresent state is only
        /// created with at least one name.
        /// </summary>
        public static AgentPresenceResult OthersPresent(IReadOnlyList<string> names) =>
            names != null && names.Count > 0 ? new AgentPresenceResult(AgentPresenceState.OthersPresent, names) : Solo;
    }
}
