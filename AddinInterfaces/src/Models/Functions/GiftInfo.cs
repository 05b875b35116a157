using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Functions
{
    /// <summary>
    /// Extra widget information carrying one address.
    /// </summary>
    [DataContract]
    public class GiftInfo : WidgetExternalInfo
    {
        /// <summary>
        /// The recipient's address. Travels under "writeTo".
        /// </summary>
        [DataMember(Name = "writeTo")]
        public string Email { get; set; }
    }
}
