/*
 * List of GeneralFilter with list-level equality: two lists are equal when, sorted by lowercase
 * Key, their filters match pair by pair, whatever their original order.
 */
using Talvezo.DotNet.Utils.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Filters
{
    [DataContract]
    public class GeneralFilters : ListBaseRef<GeneralFilter>
    {
        public GeneralFilters()
        {
        }

        public GeneralFilters(IEnumerable<GeneralFilter> generalFilters) : base(generalFilters)
        {
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is GeneralFilters v && Equals(v);
        }

        /// <summary>
        /// OrderBy is stable, so filters that share a Key stay in their list order; each pair is
        /// compared with GeneralFilter's Equals.
        /// </summary>
        public bool Equals(GeneralFilters other) => other != null && this.OrderBy(t => t.Key.ToLower()).SequenceEqual(other.OrderBy(t => t.Key.ToLower()));

        public override int GetHashCode()
        {
            // Summed, so list order does not change the hash, as it does not change Equals.
            return this.Aggregate(0, (hash, filter) => unchecked(hash + (filter?.GetHashCode() ?? 0)));
        }
    }
}
