/*
 * Data-contract base holding a single path, also used for aliases.
 */
using System.Runtime.Serialization;


namespace SyncInterfaces.Models
{
    [DataContract]
    public class ServerPath
    {
        [DataMember]
        public string path { get; set; }
    }
}
