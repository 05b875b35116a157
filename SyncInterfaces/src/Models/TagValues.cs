/*
 * List types for tag configs and tag values with lookup helpers. Each lookup returns the first
 * match, or null when none match, using exact, case-sensitive comparison.
 */
using SyncInterfaces.Helpers;
using SyncInterfaces.Interfaces;
using System.Linq;
using System.Collections.Generic;

namespace SyncInterfaces.Models
{
    public class TagConfs : List<TagConf>
    {
        public TagConf GetByName(string name)
        {
            return this.FirstOrDefault(x => x.name == name);
        }
        public TagConf GetByType(string type)
        {
            return this.FirstOrDefault(x => x.type == type);
        }
    }


    public class TagsValues : List<TagValue>
    {
        public TagValue GetById(int id)
        {
            return this.FirstOrDefault(x => x.id == id);
        }

        public TagValue FileStatusTag()
        {
            return this.FirstOrDefault(x => x.name == CommonTagNames.FILE_STATUS);
        }

        public bool IsFileStatusFinal()
        {
            var fileStatusTag = FileStatusTag();
            // True only when a tag named CommonTagNames.FILE_STATUS exists and its value's text is
            // exactly Final. A null value, a missing tag or any other casing gives false.
            var ret = (fileStatusTag != null && fileStatusTag.value?.ToString() == "Final");
            return ret;
        }
    }
}
