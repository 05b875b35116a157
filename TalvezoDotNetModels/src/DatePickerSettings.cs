/*
 * Carries date picker options, the display format and a title, for JSON binding.
 */
using Talvezo.DotNet.Utils.Json;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models
{
    [DataContract]
    public class DatePickerSettings
    {
        [DataMember(Name = "format")]
        [JsonConverter(typeof(StringOrFirstArrayElementConverter))]
        public string Format { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }
    }
}
