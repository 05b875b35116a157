using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Filters
{
    /// <summary>
    /// A hidden dashboard entry: payload fields id / filters / permissions, plus the
    /// owner's user id; OwnerUserId is null when the payload lacks it.
    /// </summary>
    [DataContract]
    public class HiddenDashboard
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "filters")]
        public List<AvailableFilter> Filters { get; set; }

        [DataMember(Name = "permissions")]
        public List<string> Permissions { get; set; }

        [DataMember(Name = "owner_user_id")]
        public int? OwnerUserId { get; set; }

        /// <summary>Triage string: dashboard id / owner / permissions / filter count.</summary>
        public string ToLogString()
        {
            // Every missing part prints as "?", so a payload lacking owner or permissions is still
            // logged instead of throwing, e.g. "dashboard 7 (ownerUserId=?, permissions=[?],
            // filterCount=2)".
            return string.Format("dashboard {0} (ownerUserId={1}, ", Id,
                       OwnerUserId?.ToString() ?? "?") +
                   $"permissions=[{(Permissions == null ? "?" : string.Join(",", Permissions))}], " +
                   $"filterCount={(Filters == null ? "?" : Filters.Count.ToString())})";
        }
    }
}
