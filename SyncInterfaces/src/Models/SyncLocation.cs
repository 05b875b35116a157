/*
 * Folder location shapes exchanged with a server as JSON. SyncLocationBase holds where a folder
 * sits on disk: inode, device, parent inode, creation time and path. SyncLocation adds id,
 * location, filename and an archive flag, and Create builds one from a SyncFileConfig. The polling
 * response holds two bags of locations, each with its own stamp and response code.
 * SetSyncLocations groups base locations under one machine id.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class SyncLocationBase
    {
        [DataMember]public string uuid;
        [DataMember]public bool auto_sync;
        [DataMember]public string inode;
        [DataMember]public string device;
        [DataMember]public string parent_inode;
        [DataMember]public long dir_created_timestamp;
        [DataMember]public string path;
    }

    [DataContract]
    public class DownloadTestFile
    {
        [DataMember] public string url;
        [DataMember] public string desc;
        [DataMember] public string md5;
        [DataMember] public string local_file;
        [DataMember] public bool valid_md5;
        [DataMember] public bool valid_upload;
        [DataMember] public string last_error;
    }

    [DataContract]
    public class SyncLocation : SyncLocationBase
    {
        [DataMember]public string id;
        [DataMember] public string location;
        [DataMember] public string filename;
        [DataMember]public bool is_archive;

        /// <summary>
        /// location and filename must be non-null here. They are lower-cased but id is not, so
        /// entries that differ only in the case of location or filename share one key.
        /// </summary>
        public string Key => $"{id}_{location.ToLower()}_{filename.ToLower()}";
        private string _fullPath;
        public string FullPath
        {
            get
            {
                // The path is computed once and cached, so later changes to path or filename are
                // not seen. Path.Combine returns filename alone when it is an absolute path.
                if (_fullPath == null)
                {
                    _fullPath = Path.Combine(path, filename);
                }
                return _fullPath;
            }
        }

        /// <summary>
        /// Only the base fields are copied from the config. id, location, filename and is_archive
        /// stay at their defaults, so Key fails until location and filename are set.
        /// </summary>
        public static SyncLocation Create(SyncFileConfig syncFileConfig)
        {
            return new SyncLocation()
            {
                path = syncFileConfig.Directory,
                uuid = syncFileConfig.FolderID,
                auto_sync = syncFileConfig.AutoSync,
                device = syncFileConfig.Drive,
                dir_created_timestamp = syncFileConfig.DirCreatedAt,
                inode = syncFileConfig.INode,
                parent_inode = syncFileConfig.ParentINode
            };
        }
    }

    [DataContract]
    public class SyncServicePollingResponse
    {
        /// <summary>
        /// ConcurrentBag keeps no defined order, so the order of the JSON array is not kept.
        /// </summary>
        [DataMember(Name = "org_list")]
        public ConcurrentBag<SyncLocation> OrgList { get; set; }
       
        [DataMember(Name = "org_last_update_stamp")]
        public double OrgLastUpdateStamp { get; set; }

        [DataMember(Name = "org_response_code")]
        public int OrgResponseCode { get; set; }

        [DataMember(Name = "sync_list")]
        public ConcurrentBag<SyncLocation> SyncList { get; set; }

        [DataMember(Name = "sync_last_update_stamp")]
        public double SyncLastUpdateStamp { get; set; }

        [DataMember(Name = "sync_response_code")]
        public int SyncResponseCode { get; set; }
    }

    [DataContract]
     public class SetSyncLocations
     {
         [DataMember]public string machine_id;
         [DataMember]public List<SyncLocationBase> locations;

         /// <summary>
         /// The capacity of 100 only presizes the list, and more locations can still be added.
         /// </summary>
         public static SetSyncLocations  NewObject(string machine)
         {
             return new SetSyncLocations()
             {
                 locations = new List<SyncLocationBase>(100),
                 machine_id = machine,
             };
         }
     }
}
