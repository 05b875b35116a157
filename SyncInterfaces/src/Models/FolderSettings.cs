/*
 * Settings for one synchronized local folder, serialized to XML and JSON. Path and filter strings
 * go to XML through CDATA wrapper properties and to JSON as plain strings, while runtime state
 * such as status, last error and network flag is kept out of XML. InitDirInfo fills the node and
 * device ids from the file system, and the two static helpers turn a folder list into the server's
 * mapping JSON and its status list.
 */
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.WinUtils.IO;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Newtonsoft.Json;
using AutoMapper;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.Utils;
using Microsoft.Extensions.Logging;
using Talvezo.DotNet.Utils.Extensions;

namespace SyncInterfaces.Models
{
    public class FolderSettings
    {
        [XmlElement]
        public bool FolderEnabled { get; set; } = true;

        /// <summary>
        /// The aliases reuse the three base values, so reading Sync or Active yields the same value
        /// as ONLINE and compares equal to it.
        /// </summary>
        [JsonConverter(typeof(DeclaredNameEnumConverter))]
        public enum FolderStatus
        {
            ONLINE,
            OFFLINE,
            NOT_TESTED,
            // Names the service (015), the agent (010) and the testers (020) use for the same states.
            Online = ONLINE,
            Sync = ONLINE,
            Active = ONLINE,
            Offline = OFFLINE,
            NotAccessible = OFFLINE,
            FolderNotExist = OFFLINE,
            New = NOT_TESTED,
        }

        public int Id
        {
            get; set;
        }

        [XmlIgnore]
        public string FolderPath { get; set; }

        [XmlElement("FolderPath")]
        [JsonIgnore]
        public XmlCDataSection FolderPathCDATA
        {
            // Wraps the path in a CDATA section so characters such as < and & are written without
            // escaping in XML; the setter reads the section's text back into FolderPath.
            get { return new XmlDocument().CreateCDataSection(FolderPath); }
            set { this.FolderPath = value.Value; }
        }

        [XmlElement]
        public bool FolderIncludeSub { get; set; }

        [XmlIgnore]
        public string IncludeRegEx { get; set; }

        [XmlElement("IncludeRegEx")]
        [JsonIgnore]
        public XmlCDataSection IncludeRegExCDATA
        {
            get
            {
                return new XmlDocument().CreateCDataSection(this.IncludeRegEx);
            }
            set { this.IncludeRegEx = value.Value; }
        }

        [XmlIgnore]
        public string ExcludeRegEx { get; set; }

        [XmlElement("ExcludeRegEx")]
        [JsonIgnore]
        public XmlCDataSection ExcludeRegExCDATA
        {
            get
            {
                return new XmlDocument().CreateCDataSection(this.ExcludeRegEx);
            }
            set { this.ExcludeRegEx = value.Value; }
        }

        [XmlElement]
        public bool AutoSync { get; set; }

        [XmlElement]
        public string NodeId { get; set; }

        [XmlElement]
        public string DevId { get; set; }

        [XmlIgnore]
        public bool IsNetworkFolder { get; set; }

        [XmlIgnore]
        public string LastError { get; set; }

        [XmlIgnore]
        public FolderStatus Status { get; set; }

        [XmlIgnore]
        public DateTime? LastPermissionCheck { get; set; }

        /// <summary>
        /// On success overwrites DevId and NodeId and returns true; on failure logs an error and
        /// returns false, leaving both as they were.
        /// </summary>
        public bool InitDirInfo()
        {
            if (WinDirectoryUtils.GetDirectoryExtraInfo(this.FolderPath, out WinDirectoryUtils.DirectoryExtraInfo extraInfo))
            {
                this.DevId = extraInfo.DeviceId.ToString();
                this.NodeId = extraInfo.INode.ToString();
                return true;
            }
            LogHelper.Error("FolderSettings: Can't get extra info for " + this.FolderPath);
            return false;
        }

        /// <summary>
        /// Needs an AutoMapper map from FolderSettings to ServerDirectory configured on the static
        /// Mapper before it is called.
        /// </summary>
        public static string ToServerFolderMappingsSerialized(List<FolderSettings> folderSettings)
        {
            var serverDirectories = Mapper.Map<List<FolderSettings>, List<ServerDirectory>>(folderSettings);
            return JsonUtils.Serialize(serverDirectories, true, false, false);
        }

        [XmlIgnore]
        public string Version { get; set; }

        /// <summary>
        /// Folders with Id 0 or below are skipped; for example, Ids 0 and 5 give a single status
        /// entry with id 5.
        /// </summary>
        public static List<ServerPathStatus> ToServerSyncPathsStatus(List<FolderSettings> folderSettings)
        {
            return folderSettings.Where(k => k.Id > 0).Select(f => new ServerPathStatus() { id = f.Id, status = f.Status }).ToList();
        }
    }
}
