/*
 * Plain holder for a data query tied to a file box, with its tags, rendered query text, last error
 * and a force-run flag.
 */
using SyncInterfaces.Models;

namespace SyncInterfaces.Models
{
    public class CustomSyncObject
    {
        public int FileBoxId { get; set; }
        public int DataQueryId { get; set; }

        public string Query { get; set; }

        public TagsValues Tags { get; set; }

        public string RenderedQuery { get; set; }
        public string LastError { get; set; }
        public bool ForceRun { get; set; }
    }
}
