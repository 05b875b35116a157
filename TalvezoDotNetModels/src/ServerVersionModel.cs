/*
 * Holds a version string for JSON binding.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models
{
    [DataContract]
    public class ServerVersionModel
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
