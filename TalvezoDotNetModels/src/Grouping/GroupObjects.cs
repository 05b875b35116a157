/*
 * Describes a group that spans from one position to another and has a hidden flag. The positions
 * are given either as plain indexes or as marks that pair an id with an index.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Grouping
{
    [DataContract]
    public class GroupObjects
    {
        /// <summary>
        /// Indexes start at -1 rather than 0, so an instance that was never given an index can be
        /// told apart from one at index 0.
        /// </summary>
        [DataMember(Name = "from-index")]
        public int FromIndex { get; set; } = -1;

        [DataMember(Name = "to-index")]
        public int ToIndex { get; set; } = -1;

        [DataMember(Name = "hidden")]
        public bool Hidden { get; set; }
    }

    [DataContract]
    public class GroupMark
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "index")]
        public int Index { get; set; } = -1;
    }

    [DataContract]
    public class GroupObjectsWithIds
    {
        [DataMember(Name = "from")]
        public GroupMark From { get; set; }

        [DataMember(Name = "to")]
        public GroupMark To { get; set; }

        [DataMember(Name = "hidden")]
        public bool Hidden { get; set; }
    }
}
