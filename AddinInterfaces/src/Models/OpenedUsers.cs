using System.Collections.Generic;
using System.Linq;
using SyncInterfaces.Models;

namespace AddinInterfaces.Models
{
    // Written from their callers (ManagedFileServerData, ManagedFileServerDatas): only the members they use.

    /// <summary>
    /// The users who have a file open; two lists are the same when their Signature is.
    /// </summary>
    public class OpenedUsers
    {
        public string Signature { get; set; }
    }

    /// <summary>
    /// The opened-files report for one file version: the document response, the last submit and
    /// the users who have it open.
    /// </summary>
    public class ReportOpenedFilesResponse : CreateDocumentResponse
    {
        public LastSubmitVersionData LastSubmitData { get; set; }
        public OpenedUsers OpenedUsers { get; set; }
    }

    public class ReportOpenedFilesResponses : List<ReportOpenedFilesResponse>
    {
        /// <summary>
        /// The report of the given file version, or null when there is none.
        /// </summary>
        public ReportOpenedFilesResponse GetByVersionId(int versionId)
        {
            return this.FirstOrDefault(r => r.document_version != null && r.document_version.id == versionId);
        }
    }

    /// <summary>
    /// A widget template the server tracks, with its last update time.
    /// </summary>
    public class TrackedReportResponse
    {
        public int WidgetId { get; set; }
        public long? UpdateTime { get; set; }
    }

    public class TrackedReportResponses : List<TrackedReportResponse>
    {
    }
}
