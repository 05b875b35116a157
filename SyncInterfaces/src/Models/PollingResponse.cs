using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class CommandData
    {
        /// <summary>Gets or sets the id.</summary>
        /// <value>The identifier.</value>
        [DataMember]
        public int id { get; set; }

        /// <summary>Gets or sets the action.</summary>
        /// <value>The action.</value>
        [DataMember]
        public string action { get; set; }

        /// <summary>Gets or sets the details.</summary>
        /// <value>The command.</value>
        [DataMember]
        public string details { get; set; }

        /// <summary>Gets or sets the update time.</summary>
        /// <value>The date time.</value>
        [DataMember]
        public long update_time { get; set; }

        /// <summary>
        /// Throws if details is null, depending on how the HtmlDecode extension handles null.
        /// </summary>
        public string DetailsDecoded
        {
            get { return details.HtmlDecode(); }
        }
    }

    /// <summary>
    /// Reply from a server poll; the cache id lets the client notice whether the command list has
    /// changed.
    /// </summary>
    [DataContract]
    public class PollingResponse
    {
        /// <summary>Gets or sets the commands response code.</summary>
        /// <value>The commands response code.</value>
        [DataMember]
        public int commands_response_code { get; set; }

        /// <summary>Gets or sets the cache id to check</summary>
        /// <value>The commands cache id.</value>
        [DataMember]
        public string commands_cache_id { get; set; }

        /// <summary>Gets or sets the commands.</summary>
        /// <value>The commands.</value>
        [DataMember]
        public List<CommandData> commands_data { get; set; }
    }
}
