/*
 * Data-contract model of a server document with its bucket, tags configuration and the current
 * user's permission names. DoDecode HTML-decodes the display strings, and IsOwner and CanSubmit
 * derive rights from the permissions set, both treating a null set as no rights.
 */
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class Document : ISafeJsonValues
    {
        [DataMember]
        public int id;

        [DataMember(Name = "scenario")]
        public string Scenario { get; set; }

        [DataMember]
        public int document_id;

        [DataMember]
        public long create_time;

        [DataMember]
        public long? update_time;

        [DataMember]
        public int? latest_version_id;

        [DataMember]
        public string name;

        [DataMember]
        public int? bucket;

        [DataMember]
        public string bucket_type;

        [DataMember]
        public string bucket_name;

        [DataMember]
        public string uuid;

        [DataMember]
        public int? date_latest_version_id;

        [DataMember]
        public bool locked;

        [DataMember]
        public bool? version_locked;

        [DataMember]
        public bool is_folder;

        [DataMember]
        public bool location_based;

        [DataMember]
        public TagConfs tags_config;

        [DataMember]
        public List<DimConf> get_dimension_tags;

        [DataMember]
        public HashSet<string> permissions;
        /// <summary>
        /// Only the name, the bucket name and the nested bucket are decoded; bucket_type and uuid
        /// stay as received.
        /// </summary>
        public void DoDecode()
        {
            this.bucket_name = StringUtils.HtmlDecode(bucket_name);
            this.name = StringUtils.HtmlDecode(name);
            this.bucket_obj?.DoDecode();
        }

        public bool IsOwner
        {
            get
            {
                return permissions?.Contains("change_document") ?? false;
            }
        }

        /// <summary>
        /// Needs the submit_new_version permission, the document unlocked, and version_locked not
        /// true, with null read as false through ToBoolOrDefault. Example: permissions holding
        /// submit_new_version, locked false and version_locked null give true; version_locked true
        /// gives false.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                return (permissions?.Contains("submit_new_version") ?? false) && !locked && (!version_locked.ToBoolOrDefault(false));
            }
        }

        [DataMember]
        public Bucket bucket_obj;
    }
}
