/*
 * Data-contract models for a list of lookup files, each with an id, a uuid and a miss count read
 * from "lut_misses". LookupFilesModel serializes as a plain collection of them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Lookups
{
    [DataContract]
    public class LookupFileModel
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// Number of lookup misses for the file.
        /// </summary>
        [DataMember(Name = "lut_misses")]
        public int LutMissesCount { get; set; }
    }

    [CollectionDataContract]
    public class LookupFilesModel : List<LookupFileModel> { }
}
