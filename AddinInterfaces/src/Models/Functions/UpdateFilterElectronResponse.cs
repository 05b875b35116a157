/*
 * Widget info carrying one filter's updated values, exclusion flag and inject-only flag. Values
 * stays an untyped object as received.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Functions
{
    [DataContract]
    public class UpdateFilterElectronResponse : WidgetExternalInfo
    {
        [DataMember(Name = "id")]
        public int? FilterId { get; set; }

        [DataMember(Name = "values")]
        public object Values { get; set; }

        [DataMember(Name = "is_excluded")]
        public bool IsExcluded { get; set; }

        [DataMember(Name = "inject_only")]
        public bool InjectOnly { get; set; }

        /// <summary>
        /// Initialised to true when an instance is constructed.
        /// </summary>
        [DataMember(Name = "is_restrict_values")]
        public bool IsRestrictValues { get; set; } = true;
    }
}
