/*
 * Pairs a folder id with its FolderStatus for reporting to the server.
 */
using System.Runtime.Serialization;


namespace SyncInterfaces.Models
{
    [DataContract]
    public class ServerPathStatus
    {
        [DataMember]
        public int id { get; set; }

        [DataMember]
        public FolderSettings.FolderStatus status { get; set; }
    }
}
