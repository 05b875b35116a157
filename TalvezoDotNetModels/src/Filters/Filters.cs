/*
 * Payload with a global filter list and a removal flag; GlobalFilters starts as an empty list, so
 * it is non-null unless replaced.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Models.Filters
{
    [DataContract]
    public class Filters
    {
        [DataMember(Name = "remove_all_existing_globals")]
        public bool RemoveExistingGlobals { get; set; }

        [DataMember(Name = "global_filters")]
        public GeneralFilters GlobalFilters { get; set; } = new GeneralFilters();
    }
}
