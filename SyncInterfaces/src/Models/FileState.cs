/*
 * Stored sync state of one file: its path, UTC modification time, folder, document id, optional
 * deletion date, record update time, auto-sync flag and version.
 */
using System;

namespace SyncInterfaces.Models
{
    public class FileState
    {
        public int Id
        {
            get; set;
        }

        public string FilePath { get; set; }

        public DateTime FileModifiedUtc { get; set; }

        public string FolderId { get; set; }

        public int DocumentId { get; set; }

        public DateTime? DeletedDate { get; set; }

        public DateTime RecordModifiedUtc { get; set; }

        public bool AutoSyncFolder { get; set; }
        public string Version { get; set; }
    }
}
