/*
 * Tag configuration shapes read from JSON: a tag's id, name, type, description, allowed values and
 * options, plus permission lists tied to particular values. The DoDecode methods HTML-decode
 * string fields after deserialization, and TagConf passes this on to its options. Fields typed as
 * object keep whatever JSON type arrives.
 */
using Talvezo.DotNet.Utils.Extensions;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SyncInterfaces.Interfaces;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class TagValuePermission
    {
        [DataMember]
        public object value;

        [DataMember]
        public string permission;
    }

    [DataContract]
    public class TagConfOption : ISafeJsonValues
    {
        [DataMember]
        public string sub_type;

        [DataMember]
        public string default_value;

        [DataMember]
        public List<object> uniq_together_values;

        [DataMember]
        public List<TagValuePermission> required_permission_for_override_values;

        [DataMember]
        public List<TagValuePermission> required_permission_values;

        public void DoDecode()
        {
            // Only default_value is decoded; sub_type and the list contents stay as received.
            default_value = default_value.HtmlDecode();
        }
    }

    [DataContract]
    public class TagConf : ISafeJsonValues
    {
        [DataMember]
        public int id;

        [DataMember]
        public string name;

        [DataMember]
        public string type;

        [DataMember]
        public string description;

        [DataMember]
        public List<object> values;

        [DataMember]
        public TagConfOption options;

        public void DoDecode()
        {
            name = name.HtmlDecode();
            description = description.HtmlDecode();
            options?.DoDecode();
        }
    }

    [DataContract]
    public class TagValue : ISafeJsonValues
    {
        [DataMember]
        public int id;

        [DataMember]
        public string name;

        [DataMember]
        public object value;

        [DataMember]
        public string label;

        public void DoDecode()
        {
            name = name.HtmlDecode();
            label = label.HtmlDecode();
            // Only a string value is decoded; numbers, booleans and other objects stay as they
            // are.
            if (value is string)
            {
                value = ((string)value).HtmlDecode();
            }
            // Conf is not a data member, so it comes from code such as InitTags rather than from
            // JSON.
            Conf?.DoDecode();
        }

        public TagConf Conf { get;  set; }
        /// <summary>
        /// label is shown when it is not null. For example, name Status, a null label and value
        /// Final give "Status: Final".
        /// </summary>
        public string DisplayName => $"{name}: {label ?? value}";
    }
}
