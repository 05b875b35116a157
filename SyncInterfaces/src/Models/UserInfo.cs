/*
 * User details that can be serialized by DataContract, using lower-camel member names, and by
 * XmlSerializer, which writes each property as an XML attribute.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SyncInterfaces.Models
{
    [DataContract()]
    public class UserInfo
    {
        [XmlAttribute()]
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [XmlAttribute()]
        [DataMember(Name = "lastAddinLoginTime")]
        public string LastAddinLoginTime { get; set; }

        [XmlAttribute()]
        [DataMember(Name = "isFirstAddinLogin")]
        public bool IsFirstAddinLogin { get; set; }
    }
}
