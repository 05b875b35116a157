/*
 * Describes one file box bound to a data query, with its id, name, sync offset, latest version and
 * whether it takes a full data dump.
 */
using System.Runtime.Serialization;

namespace SyncToAllServiceCommon.Models
{
    [DataContract]
    public class FileboxIntegration
    {
        [DataMember(Name = "is_data_dump")]
        public bool IsDataDump { get; set; }

        [DataMember(Name = "data_query")]
        public DataQuery DataQuery { get; set; }

        [DataMember(Name = "latest_version_id")]
        public int? LatestVersionId { get; set; }

        /// <summary>
        /// Non-nullable, so JSON lacking "id" leaves it 0.
        /// </summary>
        [DataMember(Name = "id")]
        public int FileBoxId { get; set; }

        [DataMember(Name = "sync_offset")]
        public int SyncOffset { get; set; }


        /// <summary>
        /// FileBox Name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Example: id 7 and name Sales give "FileBoxId=7 Name=Sales".
        /// </summary>
        public override string ToString()
        {
            return $"FileBoxId={FileBoxId} Name={Name}";
        }
    }
}
