/*
 * Wraps folder mappings as one string in the folder_mappings member.
 */
using System.Runtime.Serialization;


namespace SyncInterfaces.Models
{
    [DataContract]
    public class ServerFolderMappings
    {
        [DataMember]
        public string folder_mappings { get; set; }
    }
}
