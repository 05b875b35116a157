/*
 * Describes one document version, with its tag values and plan-cycle values, plus static helpers
 * that edit tag lists. CloneTags builds a new list of new TagValue objects. The Clone helpers then
 * change those copies, matching by id in CloneTagsAndSetValues or by CmpNoCase on the name in
 * CloneTagsAndSetValue. SetTagValue instead edits the list it is given. The cycle request and
 * response types are small JSON shapes that reuse CycleValues.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using System.Linq;
using System.Runtime.Serialization;
using SyncInterfaces.Interfaces;

namespace SyncInterfaces.Models
{
    [DataContract]
    public class DocumentVersion : ISafeJsonValues
    {
        [DataMember] public int id;
        [DataMember] public string name;
        [DataMember] public string location_uuid;
        [DataMember] public int? current_version_id;
        [DataMember] public int document;
        [DataMember] public bool date_tag_latest;
        [DataMember] public bool? dimension_tags_latest;
        [DataMember] public string status;
        [DataMember] public long create_time;
        [DataMember] public string updated_by_user_str;
        [DataMember] public TagsValues tags;
        [DataMember(Name = "plan_cycle_values")] public CycleValues CycleValues;

        /// <summary>
        /// This is formatted again on every read, and nothing is cached.
        /// </summary>
        public string CreateTimeStr => ServerFormatting.ToDisplayDate(create_time);

        public void DoDecode()
        {
            // Only name and the tags are decoded here; status and the other strings stay as
            // received.
            name = name.HtmlDecode();
            tags?.ForEach(t =>
            {
                t.DoDecode();
            });
        }

        public static TagsValues CloneTagsAndSetValues(TagsValues oldTags, TagsValues newTagValues)
        {
            // If the new list is null, the same oldTags object comes back rather than a copy.
            if (oldTags == null || newTagValues == null)
            {
                return oldTags;
            }
            // Cloning first leaves oldTags untouched, so only the copies get the new value, label
            // and name.
            TagsValues ret = CloneTags(oldTags);
            foreach (var tag in newTagValues)
            {
                // Tags are matched by id only. If ids repeat, only the first clone is updated. A
                // new tag with no match is logged and skipped, never added.
                var tagClone = ret.FirstOrDefault(v => (v.id == tag.id));
                if (tagClone != null)
                {
                    tagClone.value = tag.value;
                    tagClone.label = tag.label;
                    tagClone.name = tag.name;
                    LogHelper.Info($"Setting tag value {tagClone.name} curr={tagClone.value} to {tag.value}");
                }
                else
                {
                    LogHelper.Warn($"Tag {tag.id} {tag.name} not found.");
                }
            }
            return ret;
        }

        public static TagsValues CloneTagsAndSetValue(TagsValues oldTags, string tagName, string value)
        {
            if (oldTags == null)
            {
                return null;
            }

            var ret = CloneTags(oldTags);
            // If no name matches, the miss is only logged and the clone is still returned.
            if (!SetTagValue(ret, tagName, value))
            {
                LogHelper.Warn("CloneTagsAndSetValue-> Failed to find tag " + tagName);
            }

            var tag = ret.FirstOrDefault((tg) => { return tg.name.CmpNoCase(tagName); });
            
            if (tag != null)
            {
                tag.value = value;
            }
            return ret;
        }

        public static bool SetTagValue(TagsValues tags, string tagName, string value)
        {
            // The list must be non-null, and it is changed in place. Only the first tag whose name
            // matches by CmpNoCase is set.
            var tag = tags.FirstOrDefault((tg) => { return tg.name.CmpNoCase(tagName); });
            if (tag != null)
            {
                tag.value = value;
                return true;
            }
            return false;
        }

        public static TagsValues CloneTags(TagsValues tags)
        {
            if (tags == null)
            {
                return null;
            }
            // Each copy is shallow: value and Conf point to the same objects as in the source, so
            // a mutable value or a TagConf is shared between both lists.
            TagsValues ret = new TagsValues();
            foreach (TagValue t in tags)
            {
                ret.Add(new TagValue()
                {
                    id = t.id,
                    label = t.label,
                    name = t.name,
                    value = t.value,
                    Conf = t.Conf,
                });
            }
            return ret;
        }
    }

    /// <summary>
    /// Maps the server's plan_cycle keys onto properties with Scenario in their names; the
    /// DataMember names, not the property names, must match the payload.
    /// </summary>
    [DataContract]
    public class CycleValues
    {
        [DataMember(Name = "plan_cycle")]
        public string ScenarioCycle { get; set; }

        [DataMember(Name = "prev_plan_cycle")]
        public string PrevScenarioCycle { get; set; }

        [DataMember(Name = "planning_scenario")]
        public string PlanningScenario { get; set; }
    }


    /// <summary>
    /// Request body in which scenario and tags are both sent as plain strings.
    /// </summary>
    [DataContract]
    public class CycleTagRequest
    {
        [DataMember(Name = "scenario")]
        public string Scenario { get; set; }

        [DataMember(Name = "tags")]
        public string Tags { get; set; }
    }

    [DataContract]
    public class CycleTagResponse
    {
        [DataMember(Name = "plan_cycle_values")]
        public CycleValues ScenarioCycleValues { get; set; }
    }
}
