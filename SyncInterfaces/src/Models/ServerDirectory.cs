/*
 * Server-side form of a mapped folder: inherits path from ServerPath and adds id, filters,
 * subfolder and auto-sync flags, file-system ids, alias paths, status and version.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VersionInfo = Talvezo.DotNet.WinUtils.IO.WinDirectoryUtils.DirectoryExtraInfo;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class ServerDirectory : ServerPath
    {
        /// <summary>
        /// Static, so it never appears in the data contract and is shared by every instance.
        /// </summary>
        public static string class_version = "1";
        [DataMember]
        public int id { get; set; }

        [DataMember]
        public string include { get; set; }

        [DataMember]
        public string exclude { get; set; }

        [DataMember]
        public bool subfolders { get; set; }

        [DataMember]
        public bool autosync { get; set; }

        [DataMember]
        public string devId { get; set; }

        [DataMember]
        public string nodeId { get; set; }

        [DataMember]
        public List<ServerPath> aliases { get; set; }

        [DataMember]
        public FolderSettings.FolderStatus status { get; set; }

        [DataMember]
        public string version { get; set; }
    }
}
