/*
 * Set of enabled feature-flag names, compared with the default case-sensitive string comparer.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class FeatureFlagsHash : HashSet<string>
    {
        public FeatureFlagsHash() { }
    }
}
