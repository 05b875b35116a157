using System.Collections.Generic;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Set-once admission gate for .do request ids: each id is admitted to execute exactly
    /// once across every transport sharing this instance. Growth is host-lifetime (no eviction).
    /// </summary>
    public sealed class RequestIdLedger
    {
        private readonly object _gate = new object();
        private readonly HashSet<string> _ids = new HashSet<string>();

        /// <summary>True when this call admitted the id (first submission); false when already seen.</summary>
        public bool TryMark(string requestId)
        {
            lock (_gate)
            {
                // HashSet.Add returns false for a duplicate; a null id is also admitted, once.
                return _ids.Add(requestId);
            }
        }

        /// <summary>
        /// Clearing lets ids that were already seen be admitted again, which removes the once-only
        /// rule for them.
        /// </summary>
        public void Clear() { lock (_gate) { _ids.Clear(); } }

        public int Count { get { lock (_gate) { return _ids.Count; } } }
    }
}
