/*
 * A list of result rows tagged with a read-only key, with ParamsLists holding further keyed lists
 * beneath it.
 */
using System.Collections.Generic;

namespace AddinInterfaces.Models
{
    public class WidgetResultList : List<WidgetResult>
    {
        public string Key { get; }

        public Dictionary<string, WidgetResultList> ParamsLists { get; set; } = new Dictionary<string, WidgetResultList>();

        public WidgetResultList(string key)
        {
            this.Key = key;
        }
    }
}
