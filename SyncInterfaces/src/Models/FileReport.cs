/*
 * Per-file sync report: resolved directory, file path, result, UTC time as both a nullable date
 * and a numeric timestamp, document id, error text and folder.
 */
using System;

namespace SyncInterfaces.Models
{
    public class FileReport
    {
        public string ResolvedDir { get; set; }

        public string FilePath { get; set; }

        public SyncResult Result { get; set; }

        public DateTime? UTCTime { get; set; }

        public long UTCTimeStamp { get; set; }

        public int DocumentId { get; set; }

        public string ErrorInfo { get; set; }

        public string FolderId { get; set; }

        public bool AutoSync { get; set; }
    }
}
